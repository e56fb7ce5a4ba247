namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The correction of one kind of reference of the gate-charge adapter: its points are measured,
    /// then made the correction the adapter applies.
    /// </summary>
    public interface IGateChargeAdapterCorrectionItem
    {
        int Count { get; }
        IGateChargeAdapterCorrectionMeasurement Measurement { get; }
        /// <summary>
        /// Forgets the points measured so far.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Makes the measured points the correction the adapter applies.
        /// </summary>
        void Update();
    }

    /// <summary>
    /// A run that measures the points of one correction item.
    /// </summary>
    public interface IGateChargeAdapterCorrectionMeasurement
    {
        void Starting();
        void Measure(int id);
        void Finishing();
        void Abort();
    }
}
