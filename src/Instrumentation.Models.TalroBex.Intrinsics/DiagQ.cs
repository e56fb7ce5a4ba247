/*
 * A DiagQ names one self-test item and an optional Pause, and DiagQR turns the reply into a pass,
 * fail or aborted code.
 */
using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Runs one mainframe self-test item and answers its result code.
    /// </summary>
    public class DiagQ : Command
    {
        public enum Items
        {
            TriggerIO = 1,
            DigitalIO = 2,
            HighVoltageLed = 3,
            InterlockOpen = 4,
            InterlockClose = 5,
        }

        public DiagQ() : base("DIAG?")
        {
        }

        public Items Item { get; set; }
        /// <summary>
        /// Null leaves the parameter out.
        /// </summary>
        public Switch Pause { get; set; }

        /// <summary>
        /// The item's enum code goes first, so TriggerIO sends 1, followed by Pause.
        /// </summary>
        protected override object[] GetParameters() => new object[] { Item, Pause };
    }

    public class DiagQR
    {
        public enum Codes
        {
            Pass = 0,
            Fail = 1,
            Aborted = 2,
        }

        private Codes code;

        private DiagQR(Codes code)
        {
            this.code = code;
        }

        public Codes Code => code;

        public static DiagQR Parse(string response)
        {
            // The trimmed reply is read as an invariant-culture integer and cast to Codes;
            // non-numeric text throws, while a number outside 0 to 2 still casts.
            return new DiagQR((Codes)int.Parse(response.Trim(), CultureInfo.InvariantCulture));
        }
    }
}
