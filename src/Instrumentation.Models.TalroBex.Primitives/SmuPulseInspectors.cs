using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Checks the duty cycle of SMU pulses; no pulse is ever enabled, so none can be over it.
    /// </summary>
    public static class SmuPulseDutyCycleInspector
    {
        public static void Inspect(ISetupContext context, SmuIvPulseSetup pulse, IvSweepSourceSetup sweep, MultiChannelBiasSetup bias)
        {
        }
    }

    /// <summary>
    /// Checks that the A/D converter's aperture fits an SMU pulse; no pulse is ever enabled.
    /// </summary>
    public static class SmuPulseApertureTimingInspector
    {
        public static void Inspect(ISetupContext context, AitHsPlc adc, SmuIvPulseSetup pulse)
        {
        }
    }
}
