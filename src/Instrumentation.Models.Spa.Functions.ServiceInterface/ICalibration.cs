using System;
using System.Threading;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// The self-calibration of the mainframe and of each occupied slot, run in the background.
    /// </summary>
    public interface ICalibration
    {
        int Count { get; }
        bool SmuCalibrationExtended { get; set; }
        ICalibrationItem this[int index] { get; }
        bool Calibrating { get; }
        AutoResetEvent StateChanged { get; }
        AutoResetEvent ResultUpdated { get; }
        IRegularCalibration Automation { get; }
        bool Calibrate();
        void Abort();
        void ThrowRuntimeException();
    }

    /// <summary>
    /// The self-calibration of one slot: its result and the notes the instrument gave.
    /// </summary>
    public interface ICalibrationItem
    {
        bool Enabled { get; set; }
        bool Extendable { get; }
        bool Extended { get; set; }
        IDescriptor Target { get; }
        IDescriptor Result { get; }
        string Notes { get; }
        event EventHandler Updated;
    }

    /// <summary>
    /// Calibration that falls due every period while enabled and not suspended.
    /// </summary>
    public interface IRegularCalibration
    {
        TimeSpan Period { get; set; }
        bool Enabled { get; set; }
        bool Suspending { get; }
        AutoResetEvent Alarmed { get; }
        bool Suspend();
        bool Resume();
    }
}
