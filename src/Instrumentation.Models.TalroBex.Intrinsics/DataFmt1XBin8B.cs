using System;
using System.Linq;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// What a datum is: a measured current or voltage, a time stamp, or the value a sweep source
    /// forced.
    /// </summary>
    public enum DatumType
    {
        Current = 0,
        Voltage = 1,
        Time = 2,
        Source = 3,
        /// <summary>
        /// The primary and the secondary parameter a CMU measured in its impedance model.
        /// </summary>
        Primary = 4,
        Secondary = 5,
        /// <summary>
        /// The number of a sample, from 1.
        /// </summary>
        Index = 6,
        /// <summary>
        /// The DC bias and the AC level a CMU's level monitor reads, in V.
        /// </summary>
        DcBias = 7,
        AcLevel = 8,
    }

    /// <summary>
    /// One datum in the 8-byte binary format: byte 0 the status (bit 0 overflow, bit 1 compliance,
    /// bit 6 last datum of a step, bit 7 end of the data), byte 1 the signed range code, bytes 2 to
    /// 5 the signed count of millionths of the range's full scale, big endian, byte 6 the datum
    /// type and byte 7 the channel.
    /// </summary>
    public class DataFmt1XBin8B
    {
        /// <summary>
        /// No datum; equal to no real record.
        /// </summary>
        public static readonly DataFmt1XBin8B Empty = new DataFmt1XBin8B(new byte[0]);

        public const double CountsPerFullScale = 1e6;

        private byte[] blob;

        public DataFmt1XBin8B(byte[] blob)
        {
            this.blob = (byte[])blob.Clone();
        }

        public bool Overflow => (blob[0] & 1) != 0;
        public bool Compliance => (blob[0] & 2) != 0;
        public bool StepEnd => (blob[0] & 0x40) != 0;
        public bool DataEnd => (blob[0] & 0x80) != 0;
        public DatumType Type => (DatumType)blob[6];
        public int RangeCode => (sbyte)blob[1];
        public int Count => (blob[2] << 24) | (blob[3] << 16) | (blob[4] << 8) | blob[5];
        public int Channel => blob[7];

        public override bool Equals(object obj) => obj is DataFmt1XBin8B other && other.blob.SequenceEqual(blob);
        public override int GetHashCode() => blob.Length == 0 ? 0 : Count;
    }
}
