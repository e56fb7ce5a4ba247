using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Turns a binary current datum into amperes. The datum carries its own range, so the value
    /// does not depend on the A/D converter; an overflow is NaN marked "Overflow", a value at the
    /// compliance is marked "Compliance".
    /// </summary>
    public class SmuImDataDecoder
    {
        private AdcType adcType = AdcType.HrAdc;

        public void SetAdcType(AdcType adcType)
        {
            this.adcType = adcType;
        }

        public IQualifiedDouble Decode(DataFmt1XBin8B data)
        {
            double resolution = SmuImRanging.FullScale(data.RangeCode) / DataFmt1XBin8B.CountsPerFullScale;
            int digits = adcType == AdcType.HrAdc ? 6 : 4;
            if (data.Overflow)
            {
                return new QualifiedDouble(double.NaN, digits, resolution, new ValidityQualifier(false, "Overflow"));
            }
            return new QualifiedDouble(data.Count * resolution, digits, resolution, data.Compliance ? new ValidityQualifier(true, "Compliance") : new ValidValidityQualifier());
        }
    }

    // One decoder a kind of SMU, as the offset cancel items name them.
    public class AsHrSmuImDataDecoder : SmuImDataDecoder { }
    public class HrSmuImDataDecoder : SmuImDataDecoder { }
    public class MpSmuImDataDecoder : SmuImDataDecoder { }
    public class HpSmuImDataDecoder : SmuImDataDecoder { }
    public class HcSmuImDataDecoder : SmuImDataDecoder { }
    public class DualHcSmuImDataDecoder : SmuImDataDecoder { }
    public class HvSmuImDataDecoder : SmuImDataDecoder { }
}
