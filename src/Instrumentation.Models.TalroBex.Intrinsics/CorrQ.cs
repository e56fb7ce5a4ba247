/*
 * Each subclass passes its fixed CorrTraits type code, open, short or load, to the base, so a
 * caller sets only Channel; the reply is read by CorrQR into a result code.
 */
using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Measures the data of one correction of a CMU channel at every frequency of the list and
    /// answers how it went.
    /// </summary>
    public abstract class CorrQ : Command
    {
        private CorrTraits.Types type;

        protected CorrQ(CorrTraits.Types type) : base("CORR?")
        {
            this.type = type;
        }

        public Channel Channel { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, type };
    }

    public class CorrOpenQ : CorrQ
    {
        public CorrOpenQ() : base(CorrTraits.Types.Open)
        {
        }
    }

    public class CorrShortQ : CorrQ
    {
        public CorrShortQ() : base(CorrTraits.Types.Short)
        {
        }
    }

    public class CorrLoadQ : CorrQ
    {
        public CorrLoadQ() : base(CorrTraits.Types.Load)
        {
        }
    }

    public class CorrQR
    {
        public enum Codes
        {
            Completed = 0,
            /// <summary>
            /// NoError is a second name for 0, so a parsed 0 compares equal to both Completed and
            /// NoError.
            /// </summary>
            NoError = Completed,
            Failed = 1,
            Aborted = 2,
        }

        private Codes code;

        private CorrQR(Codes code)
        {
            this.code = code;
        }

        public Codes Code => code;

        public static CorrQR Parse(string response)
        {
            // The trimmed reply is read as an invariant-culture integer and cast to Codes;
            // non-numeric text throws, while a number such as 5 still casts to an unnamed Codes
            // value.
            return new CorrQR((Codes)int.Parse(response.Trim(), CultureInfo.InvariantCulture));
        }
    }
}
