namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Measures the correction data of the selector's paths at its built-in standards.
    /// </summary>
    public interface IDeviceCapacitanceSelectorCalibration
    {
        int PathCount { get; }
        void Initialize();
        void Finishing();
        void Calibration(DeviceCapacitanceSelectorCalibrationType type, int pathId);
        void SaveAndApply(string file);
        void Abort();
    }

    public enum DeviceCapacitanceSelectorCalibrationType
    {
        AtFixedOpen,
        AtFixedShort,
    }
}
