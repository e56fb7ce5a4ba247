/*
 * Gives read-only access to the setups of a list sweep. Unlike the staircase sweep, it uses a list
 * source, a list monitor and list timing, and its pulse setup is the multi-channel kind.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// A list sweep and the setups it is made of.
    /// </summary>
    public interface IIvListSweepSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        IIvListSweepSourceSetup Sweep { get; }
        IMultiChannelBiasSetup Bias { get; }
        IMultiChannelIvPulseSetup Pulse { get; }
        IIvListSweepMonitorSetup Monitor { get; }
        IIvListSweepTimingSetup Timing { get; }
        IAdcSetup Adc { get; }
        IWaitTimeSetup Wait { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
        IMultiChannelSpguSetup Spgu { get; }
    }
}
