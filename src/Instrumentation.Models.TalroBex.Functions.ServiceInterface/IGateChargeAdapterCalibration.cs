namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Calibrates the resistance and capacitance references of the gate-charge adapter: Initialize,
    /// then for each type Starting, Calibration of each point and Finishing, then SaveAndApply.
    /// </summary>
    public interface IGateChargeAdapterCalibration
    {
        int GetCount(GateChargeAdapterCalibrationType type);
        void Initialize();
        void Starting(GateChargeAdapterCalibrationType type);
        void Calibration(GateChargeAdapterCalibrationType type, int id);
        void Finishing(GateChargeAdapterCalibrationType type);
        /// <summary>
        /// Makes the measured points the adapter's correction and saves it to the file.
        /// </summary>
        void SaveAndApply(string file);
        void Abort();
    }

    public enum GateChargeAdapterCalibrationType
    {
        Resistance,
        Capacitance,
    }
}
