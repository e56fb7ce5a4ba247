using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
    /// <summary>
    /// Reads the columns of one setup out of the data the instrument sends after a trigger, one
    /// row a call.
    /// </summary>
    public interface IChannelDataReader
    {
        /// <summary>
        /// The reader's columns, in the order it fills them.
        /// </summary>
        DatumDescriptorSet DatumDscrs { get; }
        /// <summary>
        /// True once the reader has seen the end of a trigger's data; ClearDataEnded resets it.
        /// </summary>
        bool DataEnded { get; }

        DatumDescriptorSet CloneDatumDscrs();
        /// <summary>
        /// Fills row[offset..] with the next row's columns: 0 or more when it read a row, less
        /// than 0 at the end of the trigger's data. Throws Bus.ServiceInterface.TimeoutException
        /// when nothing comes in time.
        /// </summary>
        int Read(int timeout, IQualifiedDouble[] row, int offset);
        /// <summary>
        /// Fills row[offset..] of each of the rows in turn, as the one-row Read does: the count of
        /// rows, or less than 0 when the trigger's data end before the rows are full.
        /// </summary>
        int Read(int timeout, IQualifiedDouble[][] rows, int offset)
        {
            foreach (IQualifiedDouble[] row in rows)
            {
                if (Read(timeout, row, offset) < 0) { return -1; }
            }
            return rows.Length;
        }
        void ClearDataEnded();
    }
}
