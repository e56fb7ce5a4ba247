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
    public class IvtSamplingMonitorSetup : TimeStampMonitorSetup, IIvtSamplingMonitorSetup
    {
        private SmuSamplingSetup sampling;

        public void Associate(SmuSamplingSetup sampling)
        {
            this.sampling = sampling;
        }

        public IChannelDataReader SelectData(DatumDescriptorSet selection) => CreateReader(selection);

        /// <summary>
        /// Sets the binary data format, the time stamp and the sampling mode on the sampled
        /// channels.
        /// </summary>
        public override void SetUp()
        {
            SetUp(new Mm { Mode = Mm.Modes.Sampling, Channels = new ChannelCollection(sampling.GetChannels()) });
        }
    }
}
