namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets an SMU channel to pulse at each trigger: the channel, the output range (0 chooses it),
    /// the base it stands at, the pulse and the compliance of the other quantity.
    /// </summary>
    public abstract class SmuPulse : Command
    {
        protected SmuPulse(string mnemonic) : base(mnemonic)
        {
        }

        public Channel Channel { get; set; }
        public int Range { get; set; }
        public double Base { get; set; }
        public double Pulse { get; set; }
        public double Compliance { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Range, Base, Pulse, Compliance };
    }

    /// <summary>
    /// Pulses a voltage in V, with a current compliance in A.
    /// </summary>
    public class Pv : SmuPulse
    {
        public Pv() : base("PV")
        {
        }
    }

    /// <summary>
    /// Pulses a current in A, with a voltage compliance in V.
    /// </summary>
    public class Pi : SmuPulse
    {
        public Pi() : base("PI")
        {
        }
    }

    /// <summary>
    /// Sets the SMU pulse timing: the hold time before the first pulse, the width and, when
    /// given, the period, in s; without a period the instrument takes the shortest it can.
    /// </summary>
    public class Pt : Command
    {
        public Pt() : base("PT")
        {
        }

        public double Hold { get; set; }
        public double Width { get; set; }
        public double? Period { get; set; }

        protected override object[] GetParameters() => new object[] { Hold, Width, Period };
    }
}
