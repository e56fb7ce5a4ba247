using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Reads the data the instrument holds for the measurements run so far, row by row, through
    /// the method the function sets, until their end.
    /// </summary>
    public class VersatileDataBufferReader : VersatileInstruction
    {
        private Func<bool> method;

        /// <summary>
        /// The method that reads the data; it returns false when the reading was aborted.
        /// </summary>
        public void SetMethod(Func<bool> method) => this.method = method;

        public override string ToInstructionString() => "Read data buffer";

        protected override void Execute(IControlUnitIO cuio) => method();
    }
}
