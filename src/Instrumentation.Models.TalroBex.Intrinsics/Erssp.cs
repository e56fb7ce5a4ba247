namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the path of one channel of the SMU/AUX selector: open, the SMU input or the AUX input.
    /// </summary>
    public class Erssp : Command
    {
        public enum Paths
        {
            Open,
            Smu,
            Aux,
        }

        public Erssp() : base("ERSSP")
        {
        }

        public int Port { get; set; }
        public Paths Path { get; set; }

        protected override object[] GetParameters() => new object[] { Port, Path };
    }
}
