using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Assigns the HVCU and the HVSMU channels to the inputs of the high-voltage current expander
    /// on the digital I/O port.
    /// </summary>
    public class Erhvca : Command
    {
        public Erhvca() : base("ERHVCA")
        {
        }

        public Channel Hvcu { get; set; }
        public Channel HvSmu { get; set; }

        protected override object[] GetParameters() => new object[] { Hvcu, HvSmu };
    }

    /// <summary>
    /// Sets the path of the high-voltage current expander's output: open, the HVSMU input or the
    /// HVCU input.
    /// </summary>
    public class Erhvcr : Command
    {
        public enum Paths
        {
            Open,
            HvSmu,
            Hvcu,
        }

        public Erhvcr() : base("ERHVCR")
        {
        }

        public Paths Path { get; set; }

        protected override object[] GetParameters() => new object[] { Path };
    }

    /// <summary>
    /// Runs the self-test of the HVCU behind the high-voltage current expander; a failure also goes
    /// into the error queue.
    /// </summary>
    public class ErhvctstQ : Command
    {
        public ErhvctstQ() : base("ERHVCTST?")
        {
        }
    }

    /// <summary>
    /// The self-test result: 0 passed, 1 failed.
    /// </summary>
    public class ErhvctstQR
    {
        private int result;

        private ErhvctstQR(int result)
        {
            this.result = result;
        }

        public int Result => result;

        public static ErhvctstQR Parse(string response) => new ErhvctstQR(int.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }
}
