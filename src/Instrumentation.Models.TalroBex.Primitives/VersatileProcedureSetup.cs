using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The steps of a versatile measurement, run in order; BiasRetentive leaves the outputs on
    /// after the run.
    /// </summary>
    public class VersatileProcedureSetup : Setup, IVersatileProcedureSetup
    {
        public bool BiasRetentive { get; set; }
        public List<CommandSetup> Sequence { get; set; } = new List<CommandSetup>();

        /// <summary>
        /// Throws InvalidOperationException for an enabled step without an instruction, or when
        /// the last enabled step is recorded, which would leave the recording open.
        /// </summary>
        public void Verify()
        {
            IInstruction last = null;
            for (int i = 0; i < Sequence.Count; i++)
            {
                if (!Sequence[i].Enabled) { continue; }
                last = Sequence[i].Instruction ?? throw new InvalidOperationException("Command " + (i + 1) + " has no instruction.");
            }
            if (last is VersatileInstruction instruction && instruction.RecordedProgram != 0)
            {
                throw new InvalidOperationException("The procedure ends while recording program " + instruction.RecordedProgram + ".");
            }
        }

        /// <summary>
        /// Gives every step the procedure's context; the instructions are issued by the function.
        /// </summary>
        public override void SetUp()
        {
            foreach (CommandSetup command in Sequence) { command.Preset(Context); }
        }

        public override object Clone()
        {
            VersatileProcedureSetup copy = (VersatileProcedureSetup)base.Clone();
            copy.Sequence = Sequence.ConvertAll(command => (CommandSetup)command.Clone());
            return copy;
        }
    }
}
