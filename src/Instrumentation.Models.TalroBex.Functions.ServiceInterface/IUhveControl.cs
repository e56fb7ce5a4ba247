using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Sets up the ultra-high-voltage expander (UHVE) on the digital I/O port and diagnoses it.
    /// </summary>
    public interface IUhveControl
    {
        IUhve Configurator { get; }
        /// <summary>
        /// The expander is set up whenever the presets are restored, not only when the instrument
        /// is found in expander control.
        /// </summary>
        bool AutoDetectionEnabled { get; set; }
        string Status { get; }
        bool Diagnosable { get; }
        void Apply();
        void Diagnose(UhveDiagnosis diagnosis);
    }

    /// <summary>
    /// The UHVE diagnoses: its DC source with high voltage disabled, enabled and with the
    /// interlock open, and its output monitors.
    /// </summary>
    public enum UhveDiagnosis
    {
        HighVoltageDisable,
        HighVoltageEnable,
        InterlockOpen,
        Output,
    }
}
