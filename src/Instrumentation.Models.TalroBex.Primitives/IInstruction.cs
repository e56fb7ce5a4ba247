using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// One step of a versatile procedure, issued in turn.
    /// </summary>
    public interface IInstruction
    {
        /// <summary>
        /// True when the instrument can take the instruction; false when the time ran out first.
        /// </summary>
        bool WaitForIssue(IControlUnitIO cuio, TimeSpan timeout);
        /// <summary>
        /// Takes the program-memory recording the step before left open, null for none, and
        /// returns the one open after this instruction: the same to go on recording, a new one,
        /// or null when the instruction is issued at once.
        /// </summary>
        ProgramMemoryQueue Enqueue(ProgramMemoryQueue queue);
        void Issue(IControlUnitIO cuio);
        /// <summary>
        /// The instruction as the user reads it in an error.
        /// </summary>
        string ToInstructionString();
    }
}
