// Stands in for the instrument: the mainframe self-tests.

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        private const string DiagPass = "0";
        private const string DiagFail = "1";
        private const string DiagAborted = "2";

        private bool highVoltageLedBlinking;

        /// <summary>
        /// The trigger I/O loop-back is broken.
        /// </summary>
        public bool TriggerIOFault { get; set; }
        /// <summary>
        /// The digital I/O loop-back is broken.
        /// </summary>
        public bool DigitalIOFault { get; set; }
        public bool HighVoltageLedBlinking => highVoltageLedBlinking;

        private void RegisterDiagnosis()
        {
            handlers["DIAG?"] = QueryDiagnosis;
        }

        /// <summary>
        /// Items 1 trigger I/O, 2 digital I/O, 3 high voltage LED, 4 interlock open, 5 interlock
        /// closed. The LED blinks and its reply waits for AB.
        /// </summary>
        private string QueryDiagnosis(string[] parameters)
        {
            int item = ParseInt(parameters, 0, 1, 5);
            if (parameters.Length > 1) { ParseInt(parameters, 1, 0, 1); }
            switch (item)
            {
                case 1: return TriggerIOFault ? DiagFail : DiagPass;
                case 2: return DigitalIOFault ? DiagFail : DiagPass;
                case 3: highVoltageLedBlinking = true; return null;
                // The open test passes when the interlock is found open, the close test when closed.
                case 4: return InterlockOpen ? DiagPass : DiagFail;
                default: return InterlockOpen ? DiagFail : DiagPass;
            }
        }

        private void AbortDiagnosis()
        {
            if (highVoltageLedBlinking)
            {
                highVoltageLedBlinking = false;
                Reply(DiagAborted);
            }
        }
    }
}
