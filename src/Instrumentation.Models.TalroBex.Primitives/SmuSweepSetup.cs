using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// An SMU stepping its output from Start to Stop in Count equal steps.
    /// </summary>
    public abstract class SmuSweepSetup : SmuSourceSetup
    {
        public const int MaxCount = 10001;

        public double Start { get; set; }
        public double Stop { get; set; }
        public int Count { get; set; } = 1;

        /// <summary>
        /// The output at the step, counted from 0.
        /// </summary>
        public virtual double GetValue(int step) => Count < 2 ? Start : Start + (Stop - Start) * step / (Count - 1);

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a count out of 1 to MaxCount, or an output or a
        /// compliance the SMU cannot keep.
        /// </summary>
        public void Inspect()
        {
            if (Count < 1 || Count > MaxCount) { throw new ArgumentOutOfRangeException(nameof(Count), Count, "The count of steps is out of 1 to " + MaxCount + "."); }
            for (int i = 0; i < Count; i++) { Inspect(GetValue(i)); }
        }
    }
}
