using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Applies the phase compensation tables of a CMU channel, adaptively or not, or cancels them.
    /// </summary>
    public class Adj : Command
    {
        public enum Modes
        {
            Cancel = 0,
            Apply = 1,
            Adaptive = 2,
        }

        public Adj() : base("ADJ")
        {
        }

        public Channel Channel { get; set; }
        public Modes Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Mode };
    }

    /// <summary>
    /// Measures the phase compensation tables of a CMU channel and answers how it went.
    /// </summary>
    public class AdjQ : Command
    {
        public AdjQ() : base("ADJ?")
        {
        }

        public Channel Channel { get; set; }

        protected override object[] GetParameters() => new object[] { Channel };
    }

    public class AdjQR
    {
        public enum Codes
        {
            OK = 0,
            Failed = 1,
            Aborted = 2,
        }

        private Codes code;

        private AdjQR(Codes code)
        {
            this.code = code;
        }

        public Codes Code => code;

        public static AdjQR Parse(string response)
        {
            return new AdjQR((Codes)int.Parse(response.Trim(), CultureInfo.InvariantCulture));
        }
    }
}
