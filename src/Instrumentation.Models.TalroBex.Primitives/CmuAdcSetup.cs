using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The integration of the CMU's A/D converter: Coeff times the instrument's own count of
    /// samples (Auto), or Coeff power line cycles (Plc).
    /// </summary>
    public class CmuAdcSetup : Setup, ICmuAdcSetup
    {
        public enum Modes
        {
            Auto,
            Plc,
        }

        public Modes Mode { get; set; }
        public int Coeff { get; set; } = 2;

        public override void SetUp() => Context.Cuio.Write(Mode == Modes.Plc ? new ActPlc { Coeff = Coeff } : new ActAuto { Coeff = Coeff });
    }
}
