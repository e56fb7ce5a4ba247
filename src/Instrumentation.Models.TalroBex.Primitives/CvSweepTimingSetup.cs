using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The timing of a DC bias sweep: the hold time before the first step and the delay of each
    /// step, in s.
    /// </summary>
    public class CvSweepTimingSetup : Setup, ICvSweepTimingSetup
    {
        public double Hold { get; set; }
        public double Delay { get; set; }

        public override void SetUp() => Context.Cuio.Write(new Wtdcv { Hold = Hold, Delay = Delay });
    }
}
