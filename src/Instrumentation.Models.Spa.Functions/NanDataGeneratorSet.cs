/*
 * Writes one placeholder per column of its descriptor set, starting at offset: NaN with zero
 * digits, zero resolution and an invalid qualifier.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// Fills the selected columns no reader gives with NaN marked invalid.
    /// </summary>
    public class NanDataGeneratorSet
    {
        private DatumDescriptorSet dscrs;

        public NanDataGeneratorSet(DatumDescriptorSet dscrs)
        {
            this.dscrs = dscrs;
        }

        public DatumDescriptorSet DatumDscrs => dscrs;

        public DatumDescriptorSet CloneDatumDscrs() => dscrs.Clone();

        public void Read(IQualifiedDouble[] row, int offset)
        {
            for (int i = 0; i < dscrs.Count; i++)
            {
                // For example, offset 3 with two columns fills indexes 3 and 4, so the row must
                // reach offset + Count.
                row[offset + i] = new QualifiedDouble(double.NaN, 0, 0, new InvalidValidityQualifier());
            }
        }

        public void Read(IQualifiedDouble[][] rows, int offset)
        {
            // Every row of the block is filled at the same offset.
            foreach (IQualifiedDouble[] row in rows) { Read(row, offset); }
        }
    }
}
