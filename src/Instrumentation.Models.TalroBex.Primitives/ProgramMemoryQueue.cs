using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A recording of commands into a program of the instrument's program memory, which a DO
    /// command of the procedure runs later.
    /// </summary>
    public class ProgramMemoryQueue
    {
        private int program;
        private bool recording;

        public ProgramMemoryQueue(int program)
        {
            this.program = program;
        }

        public int Program => program;

        /// <summary>
        /// Starts the recording unless it runs.
        /// </summary>
        public void Open(IControlUnitIO cuio)
        {
            if (recording) { return; }
            cuio.Write(new St { Program = program });
            recording = true;
        }

        /// <summary>
        /// Ends the recording if it runs; the program stays in the memory.
        /// </summary>
        public void Close(IControlUnitIO cuio)
        {
            if (!recording) { return; }
            cuio.Write(new End());
            recording = false;
        }
    }
}
