namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Answers 1 once every command sent before it has been executed.
    /// </summary>
    public class OpcQ : Command
    {
        public OpcQ() : base("*OPC?")
        {
        }
    }

    public class OpcQR
    {
        private bool completed;

        private OpcQR(bool completed)
        {
            this.completed = completed;
        }

        public bool Completed => completed;

        public static OpcQR Parse(string response) => new OpcQR(response.Trim() == "1");
    }
}
