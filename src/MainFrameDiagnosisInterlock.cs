/*
 * Defines two interlock self-tests that differ only in the diagnosis item they query and the
 * descriptor they show. Each Diagnose takes a plain object lock and returns if disabled. Otherwise
 * it resets the result to none, sends a fresh query under the cuio lock context and maps the reply
 * code to PASS, FAIL or none.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MainFrameDiagnosisInterlockOpen : MainFrameDiagnosisItem, IMainFrameDiagnosisInterlockOpen
    {
        private static readonly Descriptor target = new Descriptor("Interlock, Open", "Interlock Open detection test.");

        /// <summary>
        /// A Monitor lock, unlike the Mutex of the trigger and digital I/O items; it serializes
        /// Diagnose calls on this instance only.
        /// </summary>
        private object sync;
        private IControlUnitIO cuio;

        public MainFrameDiagnosisInterlockOpen(IControlUnitIO cuio)
        {
            Throw.ForNull(cuio);
            sync = new object();
            this.cuio = cuio;
        }

        public void Diagnose()
        {
            lock (sync)
            {
                if (!enabled) { return; }
                // Publishing None first means a throw from the query or the parse leaves the item
                // at None, and the lock is released on the way out.
                UpdateResult(None);
                InvokeDiagnosis();
            }
        }

        protected override IDescriptor GetTarget() => target;

        private void InvokeDiagnosis()
        {
            DiagQR result;
            using (cuio.LockContext())
            {
                // A new query is built per call, where the trigger and digital I/O items reuse
                // one.
                cuio.Write(CreateDiagQ());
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

        private DiagQ CreateDiagQ()
        {
            return new DiagQ()
            {
                Item = DiagQ.Items.InterlockOpen,
                Pause = Switch.Off,
            };
        }
    }

    public class MainFrameDiagnosisInterlockClose : MainFrameDiagnosisItem, IMainFrameDiagnosisInterlockClose
    {
        private static readonly Descriptor target = new Descriptor("Interlock, Close", "Interlock Close detection test.");

        private object sync;
        private IControlUnitIO cuio;

        public MainFrameDiagnosisInterlockClose(IControlUnitIO cuio)
        {
            Throw.ForNull(cuio);
            sync = new object();
            this.cuio = cuio;
        }

        public void Diagnose()
        {
            lock (sync)
            {
                // The same disabled check as the open test, made while holding the lock.
                if (!enabled) { return; }
                UpdateResult(None);
                InvokeDiagnosis();
            }
        }

        protected override IDescriptor GetTarget() => target;

        private void InvokeDiagnosis()
        {
            DiagQR result;
            using (cuio.LockContext())
            {
                // Only the queried item differs from the open test, and Pause is likewise off.
                cuio.Write(CreateDiagQ());
                result = DiagQR.Parse(cuio.ReadAsString());
            }
            switch (result.Code)
            {
                case DiagQR.Codes.Pass: UpdateResult(Pass); break;
                case DiagQR.Codes.Fail: UpdateResult(Fail); break;
                default: UpdateResult(None); break;
            }
        }

        private DiagQ CreateDiagQ()
        {
            return new DiagQ()
            {
                Item = DiagQ.Items.InterlockClose,
                Pause = Switch.Off,
            };
        }
    }
}
