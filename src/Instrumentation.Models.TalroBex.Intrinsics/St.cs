namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Starts recording the commands that follow into the program of the program memory, in
    /// place of what it held; they run when the program is run.
    /// </summary>
    public class St : Command
    {
        public St() : base("ST")
        {
        }

        public int Program { get; set; }

        protected override object[] GetParameters() => new object[] { Program };
    }

    /// <summary>
    /// Ends the recording into the program memory.
    /// </summary>
    public class End : Command
    {
        public End() : base("END")
        {
        }
    }
}
