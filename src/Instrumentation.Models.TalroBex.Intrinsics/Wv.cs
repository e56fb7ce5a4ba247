namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the staircase sweep of an SMU channel: the channel, the sweep mode, the output range (0
    /// chooses it), start, stop, the count of steps and the compliance of the other quantity.
    /// </summary>
    public abstract class SmuSweep : Command
    {
        public enum Modes
        {
            LinearSingle = 1,
        }

        protected SmuSweep(string mnemonic) : base(mnemonic)
        {
        }

        public Channel Channel { get; set; }
        public Modes Mode { get; set; } = Modes.LinearSingle;
        public int Range { get; set; }
        public double Start { get; set; }
        public double Stop { get; set; }
        public int Steps { get; set; }
        public double Compliance { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Mode, Range, Start, Stop, Steps, Compliance };
    }

    /// <summary>
    /// Sweeps a voltage in V, with a current compliance in A.
    /// </summary>
    public class Wv : SmuSweep
    {
        public Wv() : base("WV")
        {
        }
    }

    /// <summary>
    /// Sweeps a current in A, with a voltage compliance in V.
    /// </summary>
    public class Wi : SmuSweep
    {
        public Wi() : base("WI")
        {
        }
    }

    /// <summary>
    /// Sets the sweep timing: the hold time before the first step and the delay of each step, in s.
    /// </summary>
    public class Wt : Command
    {
        public Wt() : base("WT")
        {
        }

        public double Hold { get; set; }
        public double Delay { get; set; }

        protected override object[] GetParameters() => new object[] { Hold, Delay };
    }

    /// <summary>
    /// Scales the settling wait of the sources or of the measurement by a coefficient.
    /// </summary>
    public class Wat : Command
    {
        public enum Waits
        {
            Source = 1,
            Measurement = 2,
        }

        public Wat() : base("WAT")
        {
        }

        public Waits Wait { get; set; }
        public double Coefficient { get; set; }

        protected override object[] GetParameters() => new object[] { Wait, Coefficient };
    }
}
