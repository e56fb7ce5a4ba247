/*
 * A front key test whose result comes only from the operator's answer, with no instrument I/O.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MainFrameDiagnosisKeys : MainFrameDiagnosisItem, IMainFrameDiagnosisKeys
    {
        private static readonly Descriptor target = new Descriptor("Front Key", "Front Key function test.");

        /// <summary>
        /// Records PASS or FAIL without checking Enabled or taking a lock.
        /// </summary>
        public void Confirm(bool functioning)
        {
            UpdateResult(functioning ? Pass : Fail);
        }

        protected override IDescriptor GetTarget() => target;
    }
}
