using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Scales the settling waits of the sources and of the measurement; 1 keeps the instrument's
    /// own.
    /// </summary>
    public class WaitTimeSetup : Setup, IWaitTimeSetup
    {
        public double SourceWait { get; set; } = 1;
        public double MeasurementWait { get; set; } = 1;

        public override void SetUp()
        {
            Context.Cuio.Write(new Wat { Wait = Wat.Waits.Source, Coefficient = SourceWait });
            Context.Cuio.Write(new Wat { Wait = Wat.Waits.Measurement, Coefficient = MeasurementWait });
        }
    }
}
