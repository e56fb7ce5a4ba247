using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Sets up the device capacitance selector, tests it and corrects the CMU for its path.
    /// </summary>
    public interface IDeviceCapacitanceSelectorControl
    {
        IDeviceCapacitanceSelector Configurator { get; }
        IDeviceCapacitanceSelectorCalibration Calibration { get; }
        bool AutoDetectionEnabled { get; set; }
        string Status { get; }
        bool Diagnosable { get; }
        void Diagnose(DeviceCapacitanceSelectorDiagnosis diagnosis);
        void Apply();
        int ApplyCorrection();
        double GetBiasDelay();
    }

    /// <summary>
    /// The tests of the selector.
    /// </summary>
    public enum DeviceCapacitanceSelectorDiagnosis
    {
        SelfTest,
    }
}
