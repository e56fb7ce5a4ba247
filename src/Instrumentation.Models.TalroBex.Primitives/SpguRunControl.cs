using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// How long the pulse generator outputs run once started: the Effective mode is the free run,
    /// Burst, a count of BurstCount pulses, or Duration, DurationTime in s.
    /// </summary>
    public class SpguRunControl
    {
        public Sprm.Modes Effective { get; set; }
        public int BurstCount { get; set; } = 1;
        public double DurationTime { get; set; } = 1;

        public Sprm.Modes Burst => Sprm.Modes.Count;
        public Sprm.Modes Duration => Sprm.Modes.Duration;

        /// <summary>
        /// Turns a free run into a burst, for a use that waits for the outputs to stop.
        /// </summary>
        public void DisableContinuous()
        {
            if (Effective == Sprm.Modes.Free) { Effective = Burst; }
        }

        public SpguRunControl Clone() => (SpguRunControl)MemberwiseClone();

        public Sprm CreateCommand() => new Sprm { Mode = Effective, Condition = Effective == Burst ? BurstCount : Effective == Duration ? DurationTime : (double?)null };
    }
}
