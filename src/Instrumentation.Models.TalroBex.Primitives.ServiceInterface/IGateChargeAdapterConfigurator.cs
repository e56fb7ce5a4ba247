namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The configurator of the gate-charge adapter.
    /// </summary>
    public interface IGateChargeAdapterConfigurator
    {
    }

    /// <summary>
    /// The gate-charge measurement through the adapter.
    /// </summary>
    public interface IGateChargeMeasurement
    {
    }
}
