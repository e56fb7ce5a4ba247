using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Sets up the gate-charge adapter and calibrates it.
    /// </summary>
    public interface IGateChargeAdapterControl
    {
        IGateChargeAdapterConfigurator Configurator { get; }
        IGateChargeAdapterCalibration Calibration { get; }
    }
}
