/*
 * Runs a blink test of the high-voltage LED that the operator judges. Blink sends the query and
 * leaves the cuio lock context open. Confirm or Abort sends an abort, reads the reply and disposes
 * that context, then stores PASS or FAIL from the answer, or none on Abort. The blinking flag,
 * changed under blinkMutex, allows at most one open blink.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using System;
using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MainFrameDiagnosisHighVoltageLed : MainFrameDiagnosisItem, IMainFrameDiagnosisHighVoltageLed, IDisposable
    {
        private static readonly Descriptor target = new Descriptor("High Voltage LED", "High Voltage LED blinking test.");

        private IControlUnitIO cuio;
        private DiagQ diagQ;
        private Mutex blinkMutex;
        private volatile bool blinking;
 
        /// <summary>
        /// Held from InvokeBlinking until AbortBlinking, so this lock context spans separate public
        /// calls.
        /// </summary>
        private IDisposable lockContext;

        public MainFrameDiagnosisHighVoltageLed(IControlUnitIO cuio)
        {
            Throw.ForNull(cuio);
            this.cuio = cuio;
            (diagQ = new DiagQ()).Item = DiagQ.Items.HighVoltageLed;
            blinkMutex = new Mutex();
            blinking = false;
        }

        public void Dispose()
        {
            if (blinking) { AbortBlinking(); }
            blinkMutex.Close();
        }
        public void Blink()
        {
            if (blinkMutex.WaitOne())
            {
                try
                {
                    // A second Blink while one is open returns without resending the query.
                    if (!enabled || blinking) { return; }
                    blinking = true;
                    UpdateResult(None);
                    InvokeBlinking();
                }
                finally { blinkMutex.ReleaseMutex(); }
            }
        }
        public void Confirm(bool functioning)
        {
            if (blinkMutex.WaitOne())
            {
                try
                {
                    // Without an open blink this does nothing, so no abort is sent to the
                    // instrument.
                    if (!blinking) { return; }
                    AbortBlinking();
                    UpdateResult(functioning ? Pass : Fail);
                    blinking = false;
                }
                finally { blinkMutex.ReleaseMutex(); }
            }
        }
        public void Abort()
        {
            if (blinkMutex.WaitOne())
            {
                try
                {
                    if (!blinking) { return; }
                    AbortBlinking();
                    UpdateResult(None);
                    blinking = false;
                }
                finally { blinkMutex.ReleaseMutex(); }
            }
        }

        private void InvokeBlinking()
        {
            // No reply is read here; AbortBlinking reads it after writing the abort.
            lockContext = cuio.LockContext();
            cuio.Write(diagQ);
        }

        private void AbortBlinking()
        {
            cuio.WriteAb();
            // The parsed reply is discarded, so Confirm's result comes only from the operator's
            // answer.
            DiagQR.Parse(cuio.ReadAsString());
            if (lockContext != null)
            {
                lockContext.Dispose();
            }
        }

        protected override IDescriptor GetTarget() => target;
    }
}
