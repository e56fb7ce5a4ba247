namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the DC bias sweep of a CMU channel: the channel, the sweep mode, start, stop and the
    /// count of steps, in V.
    /// </summary>
    public class Wdcv : Command
    {
        public Wdcv() : base("WDCV")
        {
        }

        public Channel Channel { get; set; }
        public SmuSweep.Modes Mode { get; set; } = SmuSweep.Modes.LinearSingle;
        public double Start { get; set; }
        public double Stop { get; set; }
        public int Steps { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Mode, Start, Stop, Steps };
    }

    /// <summary>
    /// Sets the measurement frequency of a CMU channel, in Hz.
    /// </summary>
    public class Fc : Command
    {
        public Fc() : base("FC")
        {
        }

        public Channel Channel { get; set; }
        public double Frequency { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Frequency };
    }

    /// <summary>
    /// Sets the impedance model the CMUs measure in, by the codes of the correction models.
    /// </summary>
    public class Imp : Command
    {
        public Imp() : base("IMP")
        {
        }

        public CorrTraits.Models Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Mode };
    }

    /// <summary>
    /// Sets the timing of the DC bias sweep: the hold time before the first step and the delay of
    /// each step, in s.
    /// </summary>
    public class Wtdcv : Command
    {
        public Wtdcv() : base("WTDCV")
        {
        }

        public double Hold { get; set; }
        public double Delay { get; set; }

        protected override object[] GetParameters() => new object[] { Hold, Delay };
    }
}
