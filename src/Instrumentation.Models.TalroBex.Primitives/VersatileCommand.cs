using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A command the user wrote, sent as it is; recorded into the program memory when Program is
    /// not 0.
    /// </summary>
    public class VersatileCommand : VersatileInstruction, ICommand
    {
        public string Text { get; set; } = "";
        public int Program { get; set; }

        public override int RecordedProgram => Program;
        public string ProgramMessage => Text;

        public override string ToInstructionString() => Text;

        protected override void Execute(IControlUnitIO cuio) => cuio.Write(this);
    }
}
