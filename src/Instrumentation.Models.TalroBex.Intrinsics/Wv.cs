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
    /// Sets the pulsed sweep of an SMU channel: as a staircase sweep, with the base it stands at
    /// between the pulses after the range.
    /// </summary>
    public abstract class SmuPulsedSweep : SmuSweep
    {
        protected SmuPulsedSweep(string mnemonic) : base(mnemonic)
        {
        }

        public double Base { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Mode, Range, Base, Start, Stop, Steps, Compliance };
    }

    /// <summary>
    /// Pulses a voltage sweep in V, with a current compliance in A.
    /// </summary>
    public class Pwv : SmuPulsedSweep
    {
        public Pwv() : base("PWV")
        {
        }
    }

    /// <summary>
    /// Pulses a current sweep in A, with a voltage compliance in V.
    /// </summary>
    public class Pwi : SmuPulsedSweep
    {
        public Pwi() : base("PWI")
        {
        }
    }

    /// <summary>
    /// Sets the synchronous sweep of an SMU channel, stepping with the primary sweep: the channel,
    /// the output range (0 chooses it), start, stop, the compliance of the other quantity, and the
    /// base when it pulses with the primary sweep.
    /// </summary>
    public abstract class SmuSynchronousSweep : Command
    {
        protected SmuSynchronousSweep(string mnemonic) : base(mnemonic)
        {
        }

        public Channel Channel { get; set; }
        public int Range { get; set; }
        public double Start { get; set; }
        public double Stop { get; set; }
        public double Compliance { get; set; }
        /// <summary>
        /// Null when the primary sweep does not pulse.
        /// </summary>
        public double? Base { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Range, Start, Stop, Compliance, Base };
    }

    /// <summary>
    /// Sweeps a voltage in V with the primary sweep, with a current compliance in A.
    /// </summary>
    public class Wsv : SmuSynchronousSweep
    {
        public Wsv() : base("WSV")
        {
        }
    }

    /// <summary>
    /// Sweeps a current in A with the primary sweep, with a voltage compliance in V.
    /// </summary>
    public class Wsi : SmuSynchronousSweep
    {
        public Wsi() : base("WSI")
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
