/*
 * Each LIM command sends a kind and a limit value, and each LIM? sends only the kind. LimQR reads
 * the single number that is replied. The subclasses fix the kind: 1 for voltage, 2 for current.
 */
using System.Globalization;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets one SMU output setting limit: kind 1 the voltage in V, kind 2 the current in A.
    /// </summary>
    public abstract class Lim : Command
    {
        private int kind;

        protected Lim(int kind, double limit) : base("LIM")
        {
            this.kind = kind;
            LimitValue = limit;
        }

        public IQualifiedDouble Limit { get; set; }

        public double LimitValue
        {
            // Write-only: each assignment replaces Limit with a new QualifiedDouble, and the
            // constructor relies on this to fill Limit.
            set { Limit = new QualifiedDouble(value); }
        }

        protected override object[] GetParameters() => new object[] { kind, Limit.Value };
    }

    public class Lim1 : Lim
    {
        /// <summary>
        /// Kind 1, starting at a 200 V limit.
        /// </summary>
        public Lim1() : base(1, 200)
        {
        }
    }

    public class Lim2 : Lim
    {
        /// <summary>
        /// Kind 2, starting at a 1 A limit.
        /// </summary>
        public Lim2() : base(2, 1)
        {
        }
    }

    /// <summary>
    /// Asks for one SMU output setting limit.
    /// </summary>
    public abstract class LimQ : Command
    {
        private int kind;

        protected LimQ(int kind) : base("LIM?")
        {
            this.kind = kind;
        }

        protected override object[] GetParameters() => new object[] { kind };
    }

    public class LimQ1 : LimQ
    {
        public LimQ1() : base(1)
        {
        }
    }

    public class LimQ2 : LimQ
    {
        public LimQ2() : base(2)
        {
        }
    }

    public class LimQR
    {
        private double limit;

        private LimQR(double limit)
        {
            this.limit = limit;
        }

        public double Limit => limit;

        /// <summary>
        /// Trims the reply and parses it in the invariant culture, so a decimal point is expected
        /// whatever the local culture.
        /// </summary>
        public static LimQR Parse(string response) => new LimQR(double.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }
}
