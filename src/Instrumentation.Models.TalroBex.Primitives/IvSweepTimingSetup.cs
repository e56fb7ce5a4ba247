using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The timing of a sweep: the hold time before the first step and the delay of each step,
    /// in s.
    /// </summary>
    public class IvSweepTimingSetup : Setup, IIvSweepTimingSetup
    {
        public double Hold { get; set; }
        public double Delay { get; set; }

        public override void SetUp() => Context.Cuio.Write(new Wt { Hold = Hold, Delay = Delay });

        /// <summary>
        /// Gives the pulse the hold before its first pulse.
        /// </summary>
        public void ApplyTo(SmuIvPulseSetup pulse) => pulse.Hold = Hold;

        /// <summary>
        /// Gives the pulse the hold before its first pulse.
        /// </summary>
        public void ApplyTo(MultiChannelIvPulseSetup pulse) => pulse.Hold = Hold;
    }
}
