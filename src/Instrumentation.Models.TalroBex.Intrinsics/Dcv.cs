namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the DC bias of a CMU channel, in V.
    /// </summary>
    public class Dcv : Command
    {
        public Dcv() : base("DCV")
        {
        }

        public Channel Channel { get; set; }
        public double Source { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Source };
    }
}
