namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Switches the level monitor on or off: while it is on, the CMU sends with each step the DC
    /// bias and the AC level it applies.
    /// </summary>
    public class Lmn : Command
    {
        public Lmn() : base("LMN")
        {
        }

        public Switch Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Mode };
    }
}
