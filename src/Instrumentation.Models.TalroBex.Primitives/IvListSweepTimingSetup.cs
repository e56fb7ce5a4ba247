using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The timing of a list sweep: the hold before the first point and the delay before each
    /// point's measurement, in s, sent with each point; pulsed points take the hold before their
    /// first pulse.
    /// </summary>
    public class IvListSweepTimingSetup : IvSweepTimingSetup, IIvListSweepTimingSetup
    {
        public const double MaxHold = 655.35;
        public const double MaxDelay = 65.535;

        private MultiChannelIvPulseSetup pulse;

        public bool Pulsed { get; set; }

        public void Associate(MultiChannelIvPulseSetup pulse)
        {
            this.pulse = pulse;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a hold or a delay out of 0 to MaxHold or
        /// MaxDelay.
        /// </summary>
        public void Inspect()
        {
            if (!(Hold >= 0 && Hold <= MaxHold)) { throw new ArgumentOutOfRangeException(nameof(Hold), Hold, "The hold is out of 0 to " + MaxHold + "."); }
            if (!(Delay >= 0 && Delay <= MaxDelay)) { throw new ArgumentOutOfRangeException(nameof(Delay), Delay, "The delay is out of 0 to " + MaxDelay + "."); }
        }

        public override void SetUp()
        {
            if (Pulsed) { ApplyTo(pulse); }
        }

        /// <summary>
        /// The timing of the point, counted from 0: only the first holds.
        /// </summary>
        public ICommand Step(int step) => new Wt { Hold = step == 0 ? Hold : 0, Delay = Delay };
    }
}
