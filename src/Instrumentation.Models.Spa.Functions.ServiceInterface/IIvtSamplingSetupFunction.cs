/*
 * Exposes an I/V-t sampling as its setup parts, each a read-only property typed by an interface of
 * the primitives service namespace, so a host reaches every part without the concrete function
 * class.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// An I/V-t sampling and the setups it is made of.
    /// </summary>
    public interface IIvtSamplingSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        ISmuSamplingSetup Sampling { get; }
        IMultiChannelBiasSetup Bias { get; }
        IIvtSamplingMonitorSetup Monitor { get; }
        IAdcSetup Adc { get; }
        IWaitTimeSetup Wait { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
        IMultiChannelSpguSetup Spgu { get; }
    }
}
