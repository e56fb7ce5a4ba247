namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the averaging of the CMU's A/D converter: a mode and its coefficient.
    /// </summary>
    public abstract class Act : Command
    {
        private int mode;

        protected Act(int mode) : base("ACT")
        {
            this.mode = mode;
        }

        public int Coeff { get; set; }

        protected override object[] GetParameters() => new object[] { mode, Coeff };
    }

    /// <summary>
    /// Averages over the instrument's own number of samples times the coefficient.
    /// </summary>
    public class ActAuto : Act
    {
        public ActAuto() : base(0)
        {
            Coeff = 2;
        }
    }

    /// <summary>
    /// Averages over the coefficient's number of power line cycles.
    /// </summary>
    public class ActPlc : Act
    {
        public ActPlc() : base(2)
        {
        }
    }
}
