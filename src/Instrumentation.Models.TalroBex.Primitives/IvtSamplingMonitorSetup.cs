using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What the instrument sends with each sample of the sampling it monitors: the readings of
    /// the sampled channels and the time stamp, named TimeStampName, when it is selected.
    /// </summary>
    public class IvtSamplingMonitorSetup : Setup, IIvtSamplingMonitorSetup
    {
        private SmuSamplingSetup sampling;
        private bool timeStamped;

        public string TimeStampName { get; set; } = "Time";

        private MeasuredDatumDescriptor TimeStamp => new MeasuredDatumDescriptor(TimeStampName, Channel.Null, DatumType.Time);

        public void Associate(SmuSamplingSetup sampling)
        {
            this.sampling = sampling;
        }

        public void CollectTimeStampData(DatumDescriptorSet set) => set.Add(TimeStamp);

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            MeasuredDatumDescriptor timeStamp = TimeStamp;
            timeStamped = selection.IndexOf(timeStamp) >= 0;
            if (timeStamped) { reader.Add(timeStamp, timeStamp.Read); }
            return reader;
        }

        /// <summary>
        /// Sets the binary data format, the time stamp and the sampling mode on the sampled
        /// channels.
        /// </summary>
        public override void SetUp()
        {
            Context.Cuio.Write(new Fmt { Format = Fmt.Formats.Format13, Mode = Fmt.Modes.Off });
            Context.Cuio.Write(new Tsc { Mode = timeStamped ? Switch.On : Switch.Off });
            Context.Cuio.Write(new Mm { Mode = Mm.Modes.Sampling, Channels = new ChannelCollection(sampling.GetChannels()) });
        }
    }
}
