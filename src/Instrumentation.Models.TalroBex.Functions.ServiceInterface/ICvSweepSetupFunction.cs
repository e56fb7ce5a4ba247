/*
 * Gathers, as read-only properties, the setups that one C-V sweep is built from. The CMU has its
 * own ADC setup type, ICmuAdcSetup, while SmuAdc uses the general IAdcSetup.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// A C-V sweep and the setups it is made of.
    /// </summary>
    public interface ICvSweepSetupFunction
    {
        /// <summary>
        /// Getters only, so callers change each part through the returned setup object.
        /// </summary>
        IMultiChannelPortSetup Port { get; }
        ICvSweepSourceSetup Sweep { get; }
        IMultiChannelBiasSetup Bias { get; }
        ICmuImpedanceModeSetup ImpedanceMode { get; }
        ICvSweepMonitorSetup Monitor { get; }
        ICvSweepTimingSetup Timing { get; }
        ICmuAdcSetup Adc { get; }
        IAdcSetup SmuAdc { get; }
        IWaitTimeSetup Wait { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
    }
}
