using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// An instruction of a versatile procedure: issuing it first ends the recording it does not
    /// continue, then starts its own if it is recorded.
    /// </summary>
    public abstract class VersatileInstruction : IInstruction
    {
        private ProgramMemoryQueue ending;
        private ProgramMemoryQueue recording;

        /// <summary>
        /// The program the instruction is recorded into; 0 issues it at once.
        /// </summary>
        public virtual int RecordedProgram => 0;

        public virtual bool WaitForIssue(IControlUnitIO cuio, TimeSpan timeout) => true;

        public ProgramMemoryQueue Enqueue(ProgramMemoryQueue queue)
        {
            int program = RecordedProgram;
            recording = program == 0 ? null : queue != null && queue.Program == program ? queue : new ProgramMemoryQueue(program);
            ending = queue == recording ? null : queue;
            return recording;
        }

        public void Issue(IControlUnitIO cuio)
        {
            if (ending != null) { ending.Close(cuio); }
            if (recording != null) { recording.Open(cuio); }
            Execute(cuio);
        }

        public abstract string ToInstructionString();

        public VersatileInstruction Clone() => (VersatileInstruction)MemberwiseClone();

        protected abstract void Execute(IControlUnitIO cuio);
    }
}
