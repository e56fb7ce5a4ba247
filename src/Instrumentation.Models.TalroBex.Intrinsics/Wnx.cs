namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the Nth channel of a multi-channel sweep, all of whose channels step together: N,
    /// the channel, the source, then as a staircase sweep, and the base when the channel pulses
    /// from it at each step. N 1 starts a new multi-channel sweep.
    /// </summary>
    public class Wnx : SmuSweep
    {
        public enum Sources
        {
            Voltage = 1,
            Current = 2,
        }

        public Wnx() : base("WNX")
        {
        }

        public int N { get; set; }
        public Sources Source { get; set; }
        /// <summary>
        /// Null when the channel does not pulse.
        /// </summary>
        public double? Base { get; set; }

        protected override object[] GetParameters() => new object[] { N, Channel, Source, Mode, Range, Start, Stop, Steps, Compliance, Base };
    }
}
