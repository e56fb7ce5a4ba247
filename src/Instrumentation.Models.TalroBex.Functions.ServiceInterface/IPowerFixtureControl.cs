using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Sets up the power fixture on the digital I/O port, self-tests and self-calibrates its UHCU
    /// and diagnoses its paths.
    /// </summary>
    public interface IPowerFixtureControl
    {
        IPowerFixture Configurator { get; }
        /// <summary>
        /// The fixture is set up whenever the presets are restored, not only when the instrument
        /// is found in fixture control.
        /// </summary>
        bool AutoDetectionEnabled { get; set; }
        string Status { get; }
        bool SelfTestExecutable { get; }
        bool SelfCalibrationExecutable { get; }
        bool IsAgB1506A_HC { get; }
        bool IsAgB1506A_Hx0 { get; }
        void Apply();
        void ExecuteSelfTest();
        void ExecuteSelfCalibration();
        IList<PowerFixtureDiagnosis> GetDiagnosables();
        void Diagnose(PowerFixtureDiagnosis diagnosis);
    }

    /// <summary>
    /// The diagnoses of the power fixture's paths.
    /// </summary>
    public enum PowerFixtureDiagnosis
    {
        KelvinOpen,
        NonKelvinShort,
        KelvinShort,
        GateShort,
        GateDrainSourceShort,
        AuxForceShort,
        AuxSenseShort,
    }
}
