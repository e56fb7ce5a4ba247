using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// A pulse generator run with biases and its monitor, and the setups it is made of.
    /// </summary>
    public interface ISpguControlSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        IMultiChannelBiasSetup Bias { get; }
        IMultiChannelSpguSetup Spgu { get; }
        ISpguControlMonitorSetup Monitor { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
    }
}
