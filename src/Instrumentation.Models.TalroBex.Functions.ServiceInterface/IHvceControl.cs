using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Sets up the high-voltage current expander (HVCE) on the digital I/O port and runs the
    /// self-test of its HVCU.
    /// </summary>
    public interface IHvceControl
    {
        IHvce Configurator { get; }
        /// <summary>
        /// The expander is set up whenever the presets are restored, not only when the instrument
        /// is found in expander control.
        /// </summary>
        bool AutoDetectionEnabled { get; set; }
        string Status { get; }
        bool SelfTestExecutable { get; }
        void Apply();
        void ExecuteSelfTest();
    }
}
