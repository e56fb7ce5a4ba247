namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the path of the atto sense unit on a channel: the SMU's output or the AUX input.
    /// </summary>
    public class Sap : Command
    {
        public enum Paths
        {
            Smu,
            Aux,
        }

        public Sap() : base("SAP")
        {
        }

        public Channel Channel { get; set; }
        public Paths Path { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Path };
    }
}
