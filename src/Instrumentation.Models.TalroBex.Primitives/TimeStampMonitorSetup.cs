using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A monitor whose data may carry the time stamp, named TimeStampName, when it is selected.
    /// </summary>
    public abstract class TimeStampMonitorSetup : Setup
    {
        private bool timeStamped;

        public string TimeStampName { get; set; } = "Time";

        private MeasuredDatumDescriptor TimeStamp => new MeasuredDatumDescriptor(TimeStampName, Channel.Null, DatumType.Time);

        public void CollectTimeStampData(DatumDescriptorSet set) => set.Add(TimeStamp);

        /// <summary>
        /// A reader that takes the time stamp if it is selected.
        /// </summary>
        protected DataRecordReader CreateReader(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            MeasuredDatumDescriptor timeStamp = TimeStamp;
            timeStamped = selection.IndexOf(timeStamp) >= 0;
            if (timeStamped) { reader.Add(timeStamp, timeStamp.Read); }
            return reader;
        }

        /// <summary>
        /// Sets the binary data format, the time stamp and the measurement mode.
        /// </summary>
        protected void SetUp(Mm measurement)
        {
            Context.Cuio.Write(DataRecordStream.Format);
            Context.Cuio.Write(new Tsc { Mode = timeStamped ? Switch.On : Switch.Off });
            Context.Cuio.Write(measurement);
        }
    }
}
