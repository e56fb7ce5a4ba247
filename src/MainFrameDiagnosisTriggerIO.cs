/*
 * Runs the trigger I/O self-test on the instrument and records PASS, FAIL or none as the result.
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
    public class MainFrameDiagnosisTriggerIO : MainFrameDiagnosisItem, IMainFrameDiagnosisTriggerIO, IDisposable
    {
        private static readonly Descriptor target = new Descriptor("Trigger I/O", "Trigger I/O function test.");

        private IControlUnitIO cuio;
        private DiagQ diagQ;
        private Mutex mutex;

        public MainFrameDiagnosisTriggerIO(IControlUnitIO cuio)
        {
            Throw.ForNull(cuio);
            this.cuio = cuio;
            // Built once and reused on every run, with the item fixed to trigger I/O and Pause
            // off.
            diagQ = new DiagQ();
            diagQ.Item = DiagQ.Items.TriggerIO;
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
                    // Checked after the mutex is acquired, so a disable made while a caller waited
                    // still takes effect.
                    if (!enabled) { return; }
                    // If the query or the parse throws, the result stays None and finally still
                    // releases the mutex.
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
            // The write and the read of its reply share one LockContext scope, disposed even on a
            // parse failure.
            using (cuio.LockContext())
            {
                cuio.Write(diagQ);
                result = DiagQR.Parse(cuio.ReadAsString());
            }
            // Codes other than Pass and Fail map to None.
            switch (result.Code)
            {
                case DiagQR.Codes.Pass: UpdateResult(Pass); break;
                case DiagQR.Codes.Fail: UpdateResult(Fail); break;
                default: UpdateResult(None); break;
            }
        }
    }
}
