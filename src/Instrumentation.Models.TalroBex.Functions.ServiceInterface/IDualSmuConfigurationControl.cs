namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Pairs two high-current SMUs as one.
    /// </summary>
    public interface IDualSmuConfigurationControl
    {
        bool Operable { get; }
        bool Applicable { get; }
        IDualSmuConfiguration DualHcSmus { get; }
        void Apply();
    }

    /// <summary>
    /// The pair the control keeps.
    /// </summary>
    public interface IDualSmuConfiguration
    {
    }
}
