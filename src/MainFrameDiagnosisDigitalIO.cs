/*
 * Runs the digital I/O self-test on the instrument and records PASS, FAIL or none as the result.
 * Diagnose serializes callers on a mutex, resets the result, sends a prebuilt query and maps the
 * parsed reply code.
 */
using System;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MainFrameDiagnosisDigitalIO : MainFrameDiagnosisItem, IMainFrameDiagnosisDigitalIO, IDisposable
    {
        private IControlUnitIO cuio;
        private DiagQ diagQ;
        private Mutex mutex;

        public MainFrameDiagnosisDigitalIO(IControlUnitIO cuio)
        {
            Throw.ForNull(cuio);
            this.cuio = cuio;
            // Built once and reused for every run, with the item fixed to digital I/O and Pause
            // off.
            diagQ = new DiagQ();
            diagQ.Item = DiagQ.Items.DigitalIO;
            diagQ.Pause = Switch.Off;
            mutex = new Mutex();
        }

        public void Dispose()
        {
            mutex.Close();
        }
        public void Diagnose()
        {
            if (mutex.WaitOne())
            {
                try
                {
                    // Enabled is read only after the mutex is held, so a caller blocked behind a
                    // running test still honours a disable made meanwhile.
                    if (!enabled) { return; }
                    // The reset is published before the round-trip; if the query or the parse
                    // throws, the result stays None and finally releases the mutex.
                    UpdateResult(None);
                    InvokeDiagnosis();
                }
                finally { mutex.ReleaseMutex(); }
            }
        }

        protected override IDescriptor GetTarget() => target;

        private void InvokeDiagnosis()
        {
            DiagQR result;
            // The write and the read of its reply share one LockContext scope, disposed even if
            // parsing throws.
            using (cuio.LockContext())
            {
                cuio.Write(diagQ);
                result = DiagQR.Parse(cuio.ReadAsString());
            }
            // Any code other than Pass or Fail leaves the result at None.
            switch (result.Code)
            {
                case DiagQR.Codes.Pass: UpdateResult(Pass); break;
                case DiagQR.Codes.Fail: UpdateResult(Fail); break;
                default: UpdateResult(None); break;
            }
        }

        private static readonly Descriptor target = new Descriptor("Digital I/O", "Digital I/O function test.");
    }
}
