namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The secondary sweep of a list sweep: forced the next of its Values before each pass of the
    /// primary list. Start and Stop are not used.
    /// </summary>
    public class SmuSecondaryListSweepSetup : SmuSecondarySweepSetup
    {
        private double[] values = new double[0];

        public SmuSecondaryListSweepSetup()
        {
            Count = 0;
        }

        /// <summary>
        /// The values in the order forced; sets Count.
        /// </summary>
        public double[] Values
        {
            get { return values; }
            set { values = value; Count = value.Length; }
        }

        public override double GetValue(int step) => values[step];

        public override object Clone()
        {
            SmuSecondaryListSweepSetup copy = (SmuSecondaryListSweepSetup)base.Clone();
            copy.values = (double[])values.Clone();
            return copy;
        }
    }
}
