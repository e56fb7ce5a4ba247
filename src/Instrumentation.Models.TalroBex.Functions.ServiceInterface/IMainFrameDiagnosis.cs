/*
 * Models the mainframe self-test. Nine typed properties reach items that Count and the indexer
 * also list in order. Each item has an Enabled switch and Target and Result descriptors. Some
 * items the instrument runs itself through Diagnose; the others an operator checks and reports
 * through Confirm.
 */
using System.Threading;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// The mainframe self-test items, in the order of the indexer.
    /// </summary>
    public interface IMainFrameDiagnosis
    {
        IMainFrameDiagnosisTriggerIO TriggerIO { get; }
        IMainFrameDiagnosisDigitalIO DigitalIO { get; }
        IMainFrameDiagnosisTouchPanel TouchPanel { get; }
        IMainFrameDiagnosisLcd Lcd { get; }
        IMainFrameDiagnosisInterlockOpen InterlockOpen { get; }
        IMainFrameDiagnosisInterlockClose InterlockClose { get; }
        IMainFrameDiagnosisHighVoltageLed HighVoltageLed { get; }
        IMainFrameDiagnosisMeasurementLed MeasurementLed { get; }
        IMainFrameDiagnosisKeys Keys { get; }
        /// <summary>
        /// Count goes with the indexer, which lists the same items as the typed properties.
        /// </summary>
        int Count { get; }
        IMainFrameDiagnosisItem this[int index] { get; }
        /// <summary>
        /// An AutoResetEvent: each Set releases one waiting thread and then resets itself, so two
        /// waiters cannot both count on one signal.
        /// </summary>
        AutoResetEvent ResultUpdated { get; }
        void ClearResults();
        void ThrowRuntimeException();
    }

    public interface IMainFrameDiagnosisItem
    {
        bool Enabled { get; set; }
        /// <summary>
        /// Target and Result are IDescriptor values, not plain strings.
        /// </summary>
        IDescriptor Target { get; }
        IDescriptor Result { get; }
    }

    /// <summary>
    /// An item the instrument tests by itself.
    /// </summary>
    public interface IMainFrameDiagnosisExecutable : IMainFrameDiagnosisItem
    {
        void Diagnose();
    }

    /// <summary>
    /// An item the operator judges and confirms.
    /// </summary>
    public interface IMainFrameDiagnosisConfirmable : IMainFrameDiagnosisItem
    {
        /// <summary>
        /// functioning is the operator's verdict: true when the part worked.
        /// </summary>
        void Confirm(bool functioning);
    }

    /// <summary>
    /// The items the instrument tests by itself: trigger I/O, digital I/O, and the interlock open
    /// and closed.
    /// </summary>
    public interface IMainFrameDiagnosisTriggerIO : IMainFrameDiagnosisExecutable { }
    public interface IMainFrameDiagnosisDigitalIO : IMainFrameDiagnosisExecutable { }
    public interface IMainFrameDiagnosisInterlockOpen : IMainFrameDiagnosisExecutable { }
    public interface IMainFrameDiagnosisInterlockClose : IMainFrameDiagnosisExecutable { }
    /// <summary>
    /// The items the operator checks, whose outcome comes back only through Confirm.
    /// </summary>
    public interface IMainFrameDiagnosisTouchPanel : IMainFrameDiagnosisConfirmable { }
    public interface IMainFrameDiagnosisLcd : IMainFrameDiagnosisConfirmable { }
    public interface IMainFrameDiagnosisMeasurementLed : IMainFrameDiagnosisConfirmable { }
    public interface IMainFrameDiagnosisKeys : IMainFrameDiagnosisConfirmable { }
    public interface IMainFrameDiagnosisRotaryKnob : IMainFrameDiagnosisConfirmable { }

    /// <summary>
    /// Of the confirmable items, only this one also has Blink and Abort.
    /// </summary>
    public interface IMainFrameDiagnosisHighVoltageLed : IMainFrameDiagnosisConfirmable
    {
        void Blink();
        void Abort();
    }
}
