using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// One channel of a multi-channel sweep, stepping with the others; when MultiChannelPulsed it
    /// pulses to each step from Base.
    /// </summary>
    public class SmuMultiChannelSweepSetup : SmuSweepSetup
    {
        public bool MultiChannelPulsed { get; set; }
        public double Base { get; set; }

        /// <summary>
        /// Sets the channel up as the first of a new multi-channel sweep.
        /// </summary>
        public override void SetUp() => SetUp(1);

        /// <summary>
        /// Sets the channel up as the order-th of the multi-channel sweep.
        /// </summary>
        public void SetUp(int order)
        {
            Wnx sweep = new Wnx { N = order, Channel = Channel, Source = CurrentForced ? Wnx.Sources.Current : Wnx.Sources.Voltage };
            sweep.Start = Start;
            sweep.Stop = Stop;
            sweep.Steps = Count;
            sweep.Compliance = Math.Abs(Compliance);
            sweep.Base = MultiChannelPulsed ? Base : null;
            Context.Cuio.Write(sweep);
        }

        /// <summary>
        /// The instrument sends the value each channel forced at the step.
        /// </summary>
        protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => record.Decode(channel, DatumType.Source);
    }
}
