using System.Collections.Generic;
using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Runs the self-test of one slot, or of all, and answers the slots that failed. With
    /// Execution Off nothing runs and the results of the last test are answered.
    /// </summary>
    public class TstQ : Command
    {
        public TstQ() : base("*TST?")
        {
        }

        public Slot Slot { get; set; }
        /// <summary>
        /// Null, the default, runs the test.
        /// </summary>
        public Switch Execution { get; set; }

        protected override object[] GetParameters() => new object[] { Slot, Execution };
    }

    /// <summary>
    /// The failed slots as one integer, the sum of 2^(code-1) over them: bit 0 for slot 1 up to
    /// bit 9 for slot 10, and bit 10 for the mainframe (code 11); 0 when every slot passed. The
    /// calibration reply has the same form.
    /// </summary>
    public class TstQR
    {
        private Slot[] failedSlots;

        private TstQR(Slot[] failedSlots)
        {
            this.failedSlots = failedSlots;
        }

        public Slot[] FailedSlots => failedSlots;

        public static TstQR Parse(string response) => new TstQR(DecodeSlots(response));

        internal static Slot[] DecodeSlots(string response)
        {
            int bits = int.Parse(response.Trim(), CultureInfo.InvariantCulture);
            List<Slot> slots = new List<Slot>();
            for (int code = 1; code <= Slot.MainFrame.Code; code++)
            {
                if ((bits & (1 << (code - 1))) != 0) { slots.Add(Slot.Decode(code)); }
            }
            return slots.ToArray();
        }
    }

    /// <summary>
    /// Brings a slot that failed its self-test back into service.
    /// </summary>
    public class Rcv : Command
    {
        public Rcv() : base("RCV")
        {
        }

        public Slot Slot { get; set; }

        protected override object[] GetParameters() => new object[] { Slot };
    }
}
