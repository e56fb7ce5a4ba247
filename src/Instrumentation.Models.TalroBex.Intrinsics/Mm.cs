namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the measurement mode and the channels that measure.
    /// </summary>
    public class Mm : Command
    {
        public enum Modes
        {
            Spot = 1,
            Staircase = 2,
            PulsedSpot = 3,
            PulsedSweep = 4,
            StaircasePulsedBias = 5,
            Sampling = 10,
            MultiChannelSweep = 16,
            CvSweep = 18,
        }

        public Mm() : base("MM")
        {
        }

        public Modes Mode { get; set; }
        /// <summary>
        /// Null when no channel measures.
        /// </summary>
        public ChannelCollection Channels { get; set; }

        protected override object[] GetParameters() => new object[] { Mode, Channels };
    }

    /// <summary>
    /// Switches the time stamp of each step on or off.
    /// </summary>
    public class Tsc : Command
    {
        public Tsc() : base("TSC")
        {
        }

        public Switch Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Mode };
    }

    /// <summary>
    /// Starts the measurement set up; its data follows.
    /// </summary>
    public class Xe : Command
    {
        public Xe() : base("XE")
        {
        }
    }
}
