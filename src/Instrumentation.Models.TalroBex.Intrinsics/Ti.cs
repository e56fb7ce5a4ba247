using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// A current measurement range code: the full scale is 10^(|code| - 20) A, so 11 is 1 nA and 8
    /// is 1 pA; a negative code fixes the range.
    /// </summary>
    public class SmuImRanging
    {
        public static readonly SmuImRanging Im1nAFixed = new SmuImRanging(-11);
        public static readonly SmuImRanging Im100pAFixed = new SmuImRanging(-10);
        public static readonly SmuImRanging Im10pAFixed = new SmuImRanging(-9);
        public static readonly SmuImRanging Im1pAFixed = new SmuImRanging(-8);

        private int code;

        private SmuImRanging(int code)
        {
            this.code = code;
        }

        public static double FullScale(int code) => Math.Pow(10, Math.Abs(code) - 20);

        public override string ToString() => code.ToString();
    }

    /// <summary>
    /// Measures the current of one channel once.
    /// </summary>
    public class Ti : Command
    {
        public Ti() : base("TI")
        {
        }

        public Channel Channel { get; set; }
        public SmuImRanging Ranging { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Ranging };
    }
}
