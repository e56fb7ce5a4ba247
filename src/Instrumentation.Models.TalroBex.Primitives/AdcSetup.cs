using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The integration time of the high-speed and the high-resolution A/D converters, in power line
    /// cycles (Coeff).
    /// </summary>
    public class AdcSetup : Setup, IAdcSetup
    {
        public AitHsPlc HsAdc { get; set; } = new AitHsPlc { Coeff = 1 };
        public AitHrPlc HrAdc { get; set; } = new AitHrPlc { Coeff = 1 };

        public override void SetUp()
        {
            Context.Cuio.Write(HsAdc);
            Context.Cuio.Write(HrAdc);
        }

        public override object Clone()
        {
            AdcSetup copy = (AdcSetup)base.Clone();
            copy.HsAdc = new AitHsPlc { Coeff = HsAdc.Coeff };
            copy.HrAdc = new AitHrPlc { Coeff = HrAdc.Coeff };
            return copy;
        }
    }
}
