using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// A measurement the host selects data from, runs and aborts.
    /// </summary>
    public interface IMeasurementFunction
    {
        bool Running { get; }
        /// <summary>
        /// The count of secondary sweep steps; 0 without a secondary sweep.
        /// </summary>
        int Var2Count { get; }

        /// <summary>
        /// The columns that can be selected.
        /// </summary>
        DatumDescriptorSet CollectData();
        void SelectData(DatumDescriptorSet data);
        /// <summary>
        /// The selected columns in row order.
        /// </summary>
        DatumDescriptorSet GetData();
        void SetDataSinker(DataSinkingMethod dataSinker);
        void SetBulkyDataSinker(BulkyDataSinkingMethod bulkyDataSinker);
        /// <summary>
        /// Runs the measurement; false when it was aborted.
        /// </summary>
        bool Invoke();
        void Abort();
    }
}
