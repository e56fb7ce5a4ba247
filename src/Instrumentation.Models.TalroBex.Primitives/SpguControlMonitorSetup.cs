using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Watches a pulse generator run: the count of pulses since the start, named PulsesName, and
    /// the time they took, named TimeName, in s, as the pulse generator reports them.
    /// </summary>
    public class SpguControlMonitorSetup : Setup, ISpguControlMonitorSetup
    {
        private MultiChannelSpguSetup spgu;

        /// <summary>
        /// True keeps the biases on after the run.
        /// </summary>
        public bool BiasRetentive { get; set; }
        public string PulsesName { get; set; } = "Pulses";
        public string TimeName { get; set; } = "Time";

        public void Associate(MultiChannelSpguSetup spgu)
        {
            this.spgu = spgu;
        }

        public void CollectData(DatumDescriptorSet set)
        {
            set.Add(new DatumDescriptor(PulsesName));
            set.Add(new DatumDescriptor(TimeName));
        }

        /// <summary>
        /// A reader of the selected columns of the monitor, which asks the pulse generator at each
        /// read.
        /// </summary>
        public IChannelDataReader CreateDataReader(DatumDescriptorSet selection) => new Reader(this, selection);

        /// <summary>
        /// The monitor only reads: nothing to set up.
        /// </summary>
        public override void SetUp()
        {
        }

        private class Reader : IChannelDataReader
        {
            private SpguControlMonitorSetup monitor;
            private DatumDescriptorSet dscrs = new DatumDescriptorSet();
            private int pulsesColumn;

            public Reader(SpguControlMonitorSetup monitor, DatumDescriptorSet selection)
            {
                this.monitor = monitor;
                DatumDescriptor pulses = new DatumDescriptor(monitor.PulsesName);
                DatumDescriptor time = new DatumDescriptor(monitor.TimeName);
                if (selection.IndexOf(pulses) >= 0) { dscrs.Add(pulses); }
                if (selection.IndexOf(time) >= 0) { dscrs.Add(time); }
                pulsesColumn = dscrs.IndexOf(pulses);
            }

            public DatumDescriptorSet DatumDscrs => dscrs;
            public bool DataEnded => false;

            public DatumDescriptorSet CloneDatumDscrs() => dscrs.Clone();

            /// <summary>
            /// Never ends: the run ends when the pulse generator stops.
            /// </summary>
            public int Read(int timeout, IQualifiedDouble[] row, int offset)
            {
                if (dscrs.Count == 0) { return 0; }
                SpstQR status = SpstQR.Parse(monitor.Context.Cuio.QueryAsString(new SpstQ(), timeout));
                for (int i = 0; i < dscrs.Count; i++)
                {
                    row[offset + i] = new QualifiedDouble(i == pulsesColumn ? status.Pulses : status.Pulses * monitor.spgu.Period);
                }
                return dscrs.Count;
            }

            /// <summary>
            /// Starts the reading of a run: the run triggers no measurement, so the other readers
            /// take their records on the spot.
            /// </summary>
            public void ClearDataEnded()
            {
                DataRecordStream.Of(monitor.Context.Cuio).Spot = true;
            }
        }
    }
}
