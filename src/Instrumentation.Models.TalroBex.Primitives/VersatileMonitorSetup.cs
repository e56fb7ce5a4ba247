using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The data of a versatile measurement: the voltage and the current each SMU of the port
    /// measured, named by the unit followed by ":V" and ":I", and the index of the row in the
    /// run from 0, named IndexName.
    /// </summary>
    public class VersatileMonitorSetup : Setup, IVersatileMonitorSetup
    {
        private MultiChannelPortSetup port;
        private int index;

        public string IndexName { get; set; } = "Index";

        public void Associate(MultiChannelPortSetup port) => this.port = port;

        public void CollectData(DatumDescriptorSet set)
        {
            foreach (MeasuredDatumDescriptor datum in Monitors()) { set.Add(datum); }
            set.Add(new DatumDescriptor(IndexName));
        }

        public IChannelDataReader CreateMonitorReader(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            foreach (MeasuredDatumDescriptor datum in Monitors())
            {
                if (selection.IndexOf(datum) >= 0) { reader.Add(datum, datum.Read); }
            }
            return reader;
        }

        public IChannelDataReader CreateIndexReader(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            DatumDescriptor datum = new DatumDescriptor(IndexName);
            if (selection.IndexOf(datum) >= 0) { reader.Add(datum, record => new QualifiedDouble(index++)); }
            return reader;
        }

        /// <summary>
        /// Sets the binary data format the readers decode and starts the index again.
        /// </summary>
        public override void SetUp()
        {
            index = 0;
            Context.Cuio.Write(DataRecordStream.Format);
        }

        private List<MeasuredDatumDescriptor> Monitors()
        {
            List<MeasuredDatumDescriptor> monitors = new List<MeasuredDatumDescriptor>();
            foreach (string unit in port.Units)
            {
                Smu smu = Context.Configuration.Map[new ResourceDescriptor(unit)] as Smu;
                if (smu == null) { continue; }
                monitors.Add(new MeasuredDatumDescriptor(unit + ":V", smu.Channel, DatumType.Voltage));
                monitors.Add(new MeasuredDatumDescriptor(unit + ":I", smu.Channel, DatumType.Current));
            }
            return monitors;
        }
    }
}
