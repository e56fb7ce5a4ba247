namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// One step of a versatile procedure: its instruction, run in turn when Enabled.
    /// </summary>
    public class CommandSetup : Setup
    {
        public bool Enabled { get; set; } = true;
        public IInstruction Instruction { get; set; }

        /// <summary>
        /// Sends nothing: the function issues the instruction in its turn.
        /// </summary>
        public override void SetUp()
        {
        }

        public override object Clone()
        {
            CommandSetup copy = (CommandSetup)base.Clone();
            copy.Instruction = Instruction is VersatileInstruction instruction ? instruction.Clone() : Instruction;
            return copy;
        }
    }
}
