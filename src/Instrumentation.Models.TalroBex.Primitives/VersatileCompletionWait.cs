using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Holds the procedure until the instrument has executed everything sent before.
    /// </summary>
    public class VersatileCompletionWait : VersatileInstruction
    {
        public override bool WaitForIssue(IControlUnitIO cuio, TimeSpan timeout) => cuio.WaitForIssue(timeout);

        public override string ToInstructionString() => "*OPC?";

        protected override void Execute(IControlUnitIO cuio)
        {
        }
    }
}
