using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A column the instrument measures: a channel's current or voltage, or the time stamp on no
    /// channel.
    /// </summary>
    public class MeasuredDatumDescriptor : DatumDescriptor
    {
        private Channel channel;
        private DatumType type;

        public MeasuredDatumDescriptor(string name, Channel channel, DatumType type) : base(name)
        {
            this.channel = channel;
            this.type = type;
        }

        public Channel Channel => channel;
        public DatumType Type => type;
        /// <summary>
        /// The range the column's values run in; null when none is given.
        /// </summary>
        public QualifiedDoubleRange Range { get; set; }

        public IQualifiedDouble Read(DataRecord record) => record.Decode(channel, type);
    }
}
