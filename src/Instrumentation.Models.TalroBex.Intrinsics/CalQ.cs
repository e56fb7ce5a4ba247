namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Runs the self-calibration of one slot, or of all, and answers the slots that failed. With
    /// Execution Off nothing runs and the results of the last calibration are answered.
    /// </summary>
    public class CalQ : Command
    {
        public CalQ() : base("*CAL?")
        {
        }

        public Slot Slot { get; set; }
        /// <summary>
        /// Off leaves out the extended part of an AS-HRSMU's calibration; taken only in extended
        /// command mode.
        /// </summary>
        public Switch Extension { get; set; }
        /// <summary>
        /// Null, the default, runs the calibration.
        /// </summary>
        public Switch Execution { get; set; }

        protected override object[] GetParameters() => new object[] { Slot, Extension, Execution };
    }

    /// <summary>
    /// The failed slots, encoded as in <see cref="TstQR"/>.
    /// </summary>
    public class CalQR
    {
        private Slot[] failedSlots;

        private CalQR(Slot[] failedSlots)
        {
            this.failedSlots = failedSlots;
        }

        public Slot[] FailedSlots => failedSlots;

        public static CalQR Parse(string response) => new CalQR(TstQR.DecodeSlots(response));
    }
}
