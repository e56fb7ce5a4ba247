namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the timing of a sampling: the hold time before the first sample and the interval, in
    /// s, and the count of samples.
    /// </summary>
    public class Mt : Command
    {
        public Mt() : base("MT")
        {
        }

        public double Hold { get; set; }
        public double Interval { get; set; }
        public int Count { get; set; }

        protected override object[] GetParameters() => new object[] { Hold, Interval, Count };
    }

    /// <summary>
    /// Measures the current of one channel once on the auto range; the datum comes in the data
    /// output format.
    /// </summary>
    public class Tti : Command
    {
        public Tti() : base("TTI")
        {
        }

        public Channel Channel { get; set; }

        protected override object[] GetParameters() => new object[] { Channel };
    }

    /// <summary>
    /// Measures the voltage of one channel once on the auto range; the datum comes in the data
    /// output format.
    /// </summary>
    public class Ttv : Command
    {
        public Ttv() : base("TTV")
        {
        }

        public Channel Channel { get; set; }

        protected override object[] GetParameters() => new object[] { Channel };
    }
}
