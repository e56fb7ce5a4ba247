/*
 * A rotary knob test whose result comes only from the operator's answer; nothing is sent to the
 * instrument.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MainFrameDiagnosisRotaryKnob : MainFrameDiagnosisItem, IMainFrameDiagnosisRotaryKnob
    {
        private static readonly Descriptor target = new Descriptor("Rotary Knob", "Rotary Knob function test.");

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
