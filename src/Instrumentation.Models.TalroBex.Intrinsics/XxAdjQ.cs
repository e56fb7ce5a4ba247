using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Asks for the signal path of a CMU channel; extended command mode only.
    /// </summary>
    public class XxAdjQ : Command
    {
        public XxAdjQ() : base("XXADJ?")
        {
        }

        public Channel Channel { get; set; }

        protected override object[] GetParameters() => new object[] { Channel };
    }

    public class XxAdjQR
    {
        private CmuPath path;

        private XxAdjQR(CmuPath path)
        {
            this.path = path;
        }

        public CmuPath Path => path;

        public static XxAdjQR Parse(string response)
        {
            return new XxAdjQR(CmuPath.Decode(int.Parse(response.Trim(), CultureInfo.InvariantCulture)));
        }
    }
}
