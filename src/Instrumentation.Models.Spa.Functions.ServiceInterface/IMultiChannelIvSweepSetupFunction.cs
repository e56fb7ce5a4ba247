/*
 * Gives read-only access to the setups of a multi-channel sweep. Its source, monitor and pulse
 * setups are the multi-channel kinds, and its timing is the same IIvSweepTimingSetup type the
 * staircase sweep uses.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// A multi-channel I-V sweep and the setups it is made of.
    /// </summary>
    public interface IMultiChannelIvSweepSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        IMultiChannelIvSweepSourceSetup Sweep { get; }
        IMultiChannelBiasSetup Bias { get; }
        IMultiChannelIvPulseSetup Pulse { get; }
        IMultiChannelIvSweepMonitorSetup Monitor { get; }
        IIvSweepTimingSetup Timing { get; }
        IAdcSetup Adc { get; }
        IWaitTimeSetup Wait { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
        IMultiChannelSpguSetup Spgu { get; }
    }
}
