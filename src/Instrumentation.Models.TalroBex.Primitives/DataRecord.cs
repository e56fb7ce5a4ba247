using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The datums the instrument sent for one step.
    /// </summary>
    public class DataRecord
    {
        private static readonly SmuImDataDecoder decoder = new SmuImDataDecoder();

        private DataFmt1XBin8B[] data;

        public DataRecord(DataFmt1XBin8B[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// The channel's datum of the type, scaled by the range code it carries as a current
        /// datum is (in V for a voltage, in s for a time); NaN marked invalid when the step has
        /// none. The offset that the info given, if any, holds for the datum's range is taken off.
        /// </summary>
        public IQualifiedDouble Decode(Channel channel, DatumType type, SmuIOffsetInfo offsets = null)
        {
            foreach (DataFmt1XBin8B datum in data)
            {
                if (datum.Channel != channel.Code || datum.Type != type) { continue; }
                IQualifiedDouble value = decoder.Decode(datum);
                DataFmt1XBin8B offset = offsets?.OffsetOn(datum.RangeCode) ?? DataFmt1XBin8B.Empty;
                if (!offset.Equals(DataFmt1XBin8B.Empty)) { value.Value -= decoder.Decode(offset).Value; }
                return value;
            }
            return new QualifiedDouble(double.NaN, 0, 0, new InvalidValidityQualifier());
        }
    }
}
