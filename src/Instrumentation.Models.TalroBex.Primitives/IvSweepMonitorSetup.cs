using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What the instrument measures at each step of a sweep: the channels of the measured data
    /// selected, and the time stamp, named TimeStampName, when it is selected. A selection names
    /// its measured data by the descriptors the setups collect, which carry their channels.
    /// </summary>
    public class IvSweepMonitorSetup : TimeStampMonitorSetup, IIvSweepMonitorSetup
    {
        public enum Modes
        {
            Simple,
            Pulsed,
            MultiStep,
        }

        private Channel[] channels = new Channel[0];

        public Modes Mode { get; set; }
        /// <summary>
        /// Takes the time stamp if it is selected; every channel with a measured datum selected
        /// measures.
        /// </summary>
        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            List<Channel> measuring = new List<Channel>();
            for (int i = 0; i < selection.Count; i++)
            {
                MeasuredDatumDescriptor datum = selection[i] as MeasuredDatumDescriptor;
                if (datum != null && datum.Type != DatumType.Time && !measuring.Contains(datum.Channel)) { measuring.Add(datum.Channel); }
            }
            channels = measuring.ToArray();
            return CreateReader(selection);
        }

        /// <summary>
        /// Sets the binary data format, the time stamp and the measurement mode with its channels.
        /// </summary>
        public override void SetUp()
        {
            SetUp(new Mm { Mode = MeasurementMode, Channels = channels.Length == 0 ? null : new ChannelCollection(channels) });
        }

        /// <summary>
        /// The measurement mode the Mode stands for.
        /// </summary>
        protected virtual Mm.Modes MeasurementMode => Mode == Modes.Pulsed ? Mm.Modes.PulsedSweep : Mode == Modes.MultiStep ? Mm.Modes.StaircasePulsedBias : Mm.Modes.Staircase;
    }
}
