using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Samples the SMUs of its bias: SampleCount samples, Interval s apart after Hold s. Its datum
    /// is the number of each sample, from 1, named IndexName.
    /// </summary>
    public class SmuSamplingSetup : Setup, ISmuSamplingSetup
    {
        /// <summary>
        /// The shortest interval in s at which the samples can be taken one by one; faster ones
        /// are transferred in bulk.
        /// </summary>
        public const double HighSpeedInterval = 0.002;

        private MultiChannelBiasSetup bias;

        public double Hold { get; set; }
        public double Interval { get; set; } = 0.01;
        public int SampleCount { get; set; } = 100;
        /// <summary>
        /// True keeps the biases and the pulse generator outputs on after the sampling.
        /// </summary>
        public bool BiasRetentive { get; set; }
        public string IndexName { get; set; } = "Index";

        private MeasuredDatumDescriptor Index => new MeasuredDatumDescriptor(IndexName, Channel.Null, DatumType.Index);

        public void Associate(MultiChannelBiasSetup bias)
        {
            this.bias = bias;
        }

        public void CollectData(DatumDescriptorSet set) => set.Add(Index);

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            MeasuredDatumDescriptor index = Index;
            if (selection.IndexOf(index) >= 0) { reader.Add(index, index.Read); }
            return reader;
        }

        public bool TestHighSpeedSampling() => Interval < HighSpeedInterval;

        /// <summary>
        /// The channels sampled: each channel the bias measures on.
        /// </summary>
        public Channel[] GetChannels()
        {
            DatumDescriptorSet data = new DatumDescriptorSet();
            bias.CollectData(data);
            List<Channel> channels = new List<Channel>();
            for (int i = 0; i < data.Count; i++)
            {
                MeasuredDatumDescriptor datum = data[i] as MeasuredDatumDescriptor;
                if (datum != null && !channels.Contains(datum.Channel)) { channels.Add(datum.Channel); }
            }
            return channels.ToArray();
        }

        public override void SetUp() => Context.Cuio.Write(new Mt { Hold = Hold, Interval = Interval, Count = SampleCount });
    }
}
