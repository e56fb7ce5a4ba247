using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The data the instrument sends after each trigger, taken a step's record at a time and
    /// shared by the readers of one control unit. The data come as 8-byte datums; a step's record
    /// ends with a datum marked as the step's last, a trigger's data with a datum marked as the
    /// end. The readers of a measurement read a row in turn: the first to ask takes the next
    /// record from the instrument, the others take the same one; the records of the last trigger
    /// are kept, so each reader may also read a block of rows in its turn.
    /// </summary>
    public class DataRecordStream
    {
        private const int DatumSize = 8;

        /// <summary>
        /// The data format the stream decodes: 8-byte binary datums.
        /// </summary>
        public static readonly Fmt Format = new Fmt { Format = Fmt.Formats.Format13, Mode = Fmt.Modes.Off };

        private static ConditionalWeakTable<IControlUnitIO, DataRecordStream> streams = new ConditionalWeakTable<IControlUnitIO, DataRecordStream>();

        private IControlUnitIO cuio;
        private List<DataFmt1XBin8B> pending = new List<DataFmt1XBin8B>();
        private DataRecord current;
        private List<DataRecord> records = new List<DataRecord>();
        private int taken;
        private int triggers;
        private int takenAtTrigger;

        private DataRecordStream(IControlUnitIO cuio)
        {
            this.cuio = cuio;
        }

        /// <summary>
        /// The count of records and ends taken so far.
        /// </summary>
        public int Taken => taken;
        /// <summary>
        /// The count of triggers sent so far.
        /// </summary>
        public int Triggers => triggers;
        /// <summary>
        /// Taken as it was at the last trigger or drop: what was taken before is no data of that
        /// trigger.
        /// </summary>
        public int TakenAtTrigger => takenAtTrigger;
        /// <summary>
        /// The record taken last; null when that was the end of a trigger's data.
        /// </summary>
        public DataRecord Current => current;
        /// <summary>
        /// True while a run that triggers no measurement reads: the readers then take their
        /// records on the spot. A trigger, or a reader cleared for the next block, ends it.
        /// </summary>
        public bool Spot { get; set; }

        public static DataRecordStream Of(IControlUnitIO cuio) => streams.GetValue(cuio, key => new DataRecordStream(key));

        /// <summary>
        /// Notes that a trigger goes out; the data that come next are its.
        /// </summary>
        public void Triggered()
        {
            triggers++;
            Drop();
            Spot = false;
        }

        /// <summary>
        /// Drops the records taken so far, as a run's reading starts after them on every trigger
        /// path, the execute commands a sweep queues among its steps too.
        /// </summary>
        public void Drop()
        {
            takenAtTrigger = taken;
            records.Clear();
        }

        /// <summary>
        /// The record or end taken as the number given of all taken, one after the last trigger.
        /// </summary>
        public DataRecord RecordAt(int number) => records[number - takenAtTrigger - 1];

        /// <summary>
        /// Takes the next record or end. Throws Bus.ServiceInterface.TimeoutException when none
        /// comes in time; the datums read by then are kept for the next call.
        /// </summary>
        public void TakeNext(int timeout)
        {
            for (;;)
            {
                DataFmt1XBin8B datum = new DataFmt1XBin8B(cuio.ReadAsByteArray(DatumSize, timeout));
                if (datum.DataEnd)
                {
                    current = null;
                    break;
                }
                pending.Add(datum);
                if (datum.StepEnd)
                {
                    current = new DataRecord(pending.ToArray());
                    break;
                }
            }
            pending.Clear();
            records.Add(current);
            taken++;
        }

        /// <summary>
        /// A record measured on the spot: each measured current or voltage of a channel among the
        /// columns given, once, in the binary format.
        /// </summary>
        public DataRecord TakeSpot(DatumDescriptorSet columns, int timeout)
        {
            List<ICommand> measurements = new List<ICommand>();
            for (int i = 0; i < columns.Count; i++)
            {
                MeasuredDatumDescriptor column = columns[i] as MeasuredDatumDescriptor;
                if (column == null) { continue; }
                if (column.Type == DatumType.Current) { measurements.Add(new Tti { Channel = column.Channel }); }
                if (column.Type == DatumType.Voltage) { measurements.Add(new Ttv { Channel = column.Channel }); }
            }
            DataFmt1XBin8B[] data = new DataFmt1XBin8B[measurements.Count];
            if (data.Length > 0)
            {
                cuio.Write(Format);
                cuio.Enqueue(measurements.ToArray());
                cuio.FlushQueue();
            }
            for (int i = 0; i < data.Length; i++) { data[i] = new DataFmt1XBin8B(cuio.ReadAsByteArray(DatumSize, timeout)); }
            return new DataRecord(data);
        }
    }
}
