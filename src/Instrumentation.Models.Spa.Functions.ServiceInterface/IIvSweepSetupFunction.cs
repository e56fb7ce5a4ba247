/*
 * Gives read-only access to the setups of a staircase sweep. Its pulse setup is for one SMU, while
 * its port, bias, ADC, wait, selector-relay and SPGU setups have the same types as in the other
 * sweeps.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// A staircase I-V sweep and the setups it is made of.
    /// </summary>
    public interface IIvSweepSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        IIvSweepSourceSetup Sweep { get; }
        IMultiChannelBiasSetup Bias { get; }
        ISmuIvPulseSetup Pulse { get; }
        IIvSweepMonitorSetup Monitor { get; }
        IIvSweepTimingSetup Timing { get; }
        IAdcSetup Adc { get; }
        IWaitTimeSetup Wait { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
        IMultiChannelSpguSetup Spgu { get; }
    }
}
