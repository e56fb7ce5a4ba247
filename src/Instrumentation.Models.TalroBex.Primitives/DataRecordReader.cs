using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Reads the columns of one setup out of the step records of the control unit's data. Every
    /// reader, one without columns too, takes part in the turn of its measurement's readers, so
    /// all of them see the same rows and the same end.
    /// </summary>
    public class DataRecordReader : IChannelDataReader
    {
        private DataRecordStream stream;
        private UnitConfiguration configuration;
        private DatumDescriptorSet dscrs = new DatumDescriptorSet();
        private List<Func<DataRecord, IQualifiedDouble>> columns = new List<Func<DataRecord, IQualifiedDouble>>();
        private int triggers;
        private int position;
        private bool dataEnded;

        public DataRecordReader(ISetupContext context)
        {
            stream = DataRecordStream.Of(context.Cuio);
            configuration = context.Configuration;
            triggers = stream.Triggers;
            position = stream.Taken;
        }

        public DatumDescriptorSet DatumDscrs => dscrs;
        public bool DataEnded => dataEnded;

        /// <summary>
        /// Adds a column; its value for a step comes from the record. A current an SMU measured
        /// reads less the zero-cancel offsets the SMU holds at the time of the reading.
        /// </summary>
        public void Add(DatumDescriptor descriptor, Func<DataRecord, IQualifiedDouble> column)
        {
            dscrs.Add(descriptor);
            MeasuredDatumDescriptor current = descriptor as MeasuredDatumDescriptor;
            Smu smu = current?.Type == DatumType.Current ? Array.Find(configuration.GetChannelUnits(), unit => unit.Channel.Equals(current.Channel)) as Smu : null;
            columns.Add(smu == null ? column : record => record.Decode(current.Channel, DatumType.Current, smu.IOffsetInfo));
        }

        public DatumDescriptorSet CloneDatumDscrs() => dscrs.Clone();

        public int Read(int timeout, IQualifiedDouble[] row, int offset)
        {
            // A new trigger, or a cleared end, makes only what comes after it this reader's data.
            if (triggers != stream.Triggers)
            {
                triggers = stream.Triggers;
                position = Math.Max(position, stream.TakenAtTrigger);
                dataEnded = false;
            }
            DataRecord record;
            if (stream.Spot)
            {
                record = stream.TakeSpot(dscrs, timeout);
            }
            else
            {
                if (position == stream.Taken) { stream.TakeNext(timeout); }
                record = stream.RecordAt(++position);
            }
            if (record == null)
            {
                dataEnded = true;
                return -1;
            }
            for (int i = 0; i < columns.Count; i++) { row[offset + i] = columns[i](record); }
            return columns.Count;
        }

        public void ClearDataEnded()
        {
            dataEnded = false;
            position = stream.Taken;
            stream.Drop();
            stream.Spot = false;
        }
    }
}
