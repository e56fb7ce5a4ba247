namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the AC signal level of a CMU channel, in V.
    /// </summary>
    public class Acv : Command
    {
        public Acv() : base("ACV")
        {
        }

        public Channel Channel { get; set; }
        public double ACLevel { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, ACLevel };
    }
}
