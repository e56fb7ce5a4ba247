using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Assigns the MFCMU, the HV SMU and the gate SMU to the device capacitance selector;
    /// Channel.Null leaves an input free, and without channels every input is freed.
    /// </summary>
    public class Ercmaa : Command
    {
        private Channel cmu;
        private Channel hvSmu;
        private Channel gSmu;

        public Ercmaa() : base("ERCMAA")
        {
        }

        public Ercmaa(Channel cmu, Channel hvSmu, Channel gSmu) : this()
        {
            this.cmu = cmu;
            this.hvSmu = hvSmu;
            this.gSmu = gSmu;
        }

        protected override object[] GetParameters() => new object[] { cmu, hvSmu, gSmu };
    }

    public class ErcmaaQ : Command
    {
        public ErcmaaQ() : base("ERCMAA?")
        {
        }
    }

    /// <summary>
    /// The reply <c>cmu,hvsmu,gsmu</c>: channel numbers, 0 for a free input.
    /// </summary>
    public class ErcmaaQR
    {
        private int[] channels;

        private ErcmaaQR(int[] channels)
        {
            this.channels = channels;
        }

        public int Cmu => channels[0];
        public int HvSmu => channels[1];
        public int GSmu => channels[2];

        public static ErcmaaQR Parse(string response) => new ErcmaaQR(ParseIntegers(response, 3));

        /// <summary>
        /// The first count integers of a comma-separated reply.
        /// </summary>
        internal static int[] ParseIntegers(string response, int count)
        {
            string[] fields = response.Trim().Split(',');
            int[] values = new int[count];
            for (int i = 0; i < count; i++) { values[i] = int.Parse(fields[i], CultureInfo.InvariantCulture); }
            return values;
        }
    }

    /// <summary>
    /// Runs the self-test of the device capacitance selector and answers its result.
    /// </summary>
    public class ErcmadiagQ : Command
    {
        public ErcmadiagQ() : base("ERCMADIAG?")
        {
        }
    }

    /// <summary>
    /// The reply: 0 passed; a failure also puts its error into the error queue.
    /// </summary>
    public class ErcmadiagQR
    {
        private int code;

        private ErcmadiagQR(int code)
        {
            this.code = code;
        }

        public int Code => code;

        public static ErcmadiagQR Parse(string response) => new ErcmadiagQR(ErcmaaQR.ParseIntegers(response, 1)[0]);
    }
}
