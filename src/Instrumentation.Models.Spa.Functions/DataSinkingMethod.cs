using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// Takes one row of a measurement, or null at its end; returns the count taken. The row array
    /// is reused for the next row.
    /// </summary>
    public delegate int DataSinkingMethod(IQualifiedDouble[] row);

    /// <summary>
    /// Takes a block of rows; flushing marks the last block. Returns the count taken.
    /// </summary>
    public delegate int BulkyDataSinkingMethod(IQualifiedDouble[][] rows, bool flushing);
}
