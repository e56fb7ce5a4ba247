using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The zero-current offsets of an SMU, one raw datum a fixed range, with the line frequency
    /// and the integration time they were measured at. A range not measured is Empty.
    /// </summary>
    public class SmuIOffsetInfo
    {
        public SmuIOffsetInfo()
        {
            Im1nARange = DataFmt1XBin8B.Empty;
            Im100pARange = DataFmt1XBin8B.Empty;
            Im10pARange = DataFmt1XBin8B.Empty;
            Im1pARange = DataFmt1XBin8B.Empty;
        }

        /// <summary>
        /// The line frequency in Hz.
        /// </summary>
        public double Plc { get; set; }
        public int IntegPlcCount { get; set; }
        public DataFmt1XBin8B Im1nARange { get; set; }
        public DataFmt1XBin8B Im100pARange { get; set; }
        public DataFmt1XBin8B Im10pARange { get; set; }
        public DataFmt1XBin8B Im1pARange { get; set; }

        /// <summary>
        /// The offset measured on the range of the code given, fixed or auto; Empty when none is.
        /// </summary>
        public DataFmt1XBin8B OffsetOn(int rangeCode)
        {
            foreach (DataFmt1XBin8B offset in new[] { Im1nARange, Im100pARange, Im10pARange, Im1pARange })
            {
                if (!offset.Equals(DataFmt1XBin8B.Empty) && Math.Abs(offset.RangeCode) == Math.Abs(rangeCode)) { return offset; }
            }
            return DataFmt1XBin8B.Empty;
        }
    }
}
