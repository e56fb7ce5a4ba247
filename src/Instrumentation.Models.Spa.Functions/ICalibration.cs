namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The self-calibration as the functions layer runs it.
    /// </summary>
    public interface ICalibration : ServiceInterface.ICalibration
    {
        new IRegularCalibration Automation { get; }
    }

    /// <summary>
    /// A calibration item that can be run and aborted.
    /// </summary>
    public interface ICalibrationItem : ServiceInterface.ICalibrationItem
    {
        void Calibrate();
        void Abort();
    }

    /// <summary>
    /// The regular calibration as the functions layer runs it.
    /// </summary>
    public interface IRegularCalibration : ServiceInterface.IRegularCalibration
    {
        void Calibrate();
        void Abort();
    }
}
