namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Forces a constant output from an SMU channel: the channel, the output range (0 chooses
    /// it), the output, and the compliance of the other quantity, which may be left out.
    /// </summary>
    public abstract class SmuForce : Command
    {
        protected SmuForce(string mnemonic) : base(mnemonic)
        {
        }

        public Channel Channel { get; set; }
        public int Range { get; set; }
        public double Output { get; set; }
        public double? Compliance { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Range, Output, Compliance };
    }

    /// <summary>
    /// Forces a voltage in V, with a current compliance in A.
    /// </summary>
    public class Dv : SmuForce
    {
        public Dv() : base("DV")
        {
        }
    }

    /// <summary>
    /// Forces a current in A, with a voltage compliance in V.
    /// </summary>
    public class Di : SmuForce
    {
        public Di() : base("DI")
        {
        }
    }
}
