using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Checks the duty cycle of SMU pulses.
    /// </summary>
    public static class SmuPulseDutyCycleInspector
    {
        public const double MaxDutyCycle = 0.5;

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the pulses take more than MaxDutyCycle of a
        /// period given; the shortest period the instrument takes keeps within it.
        /// </summary>
        public static void Inspect(ISetupContext context, SmuIvPulseSetup pulse, IvSweepSourceSetup sweep, MultiChannelBiasSetup bias) => Inspect(pulse.Pulse.Width, pulse.Pulse.Period);

        /// <summary>
        /// As for a staircase sweep's pulse.
        /// </summary>
        public static void Inspect(ISetupContext context, MultiChannelIvPulseSetup pulse, MultiChannelIvSweepSourceSetup sweep, MultiChannelBiasSetup bias) => Inspect(pulse.Width, pulse.PeriodValue);

        private static void Inspect(double width, double period)
        {
            if (width > MaxDutyCycle * period)
            {
                throw new ArgumentOutOfRangeException("pulse", width / period, "The duty cycle is beyond " + MaxDutyCycle + ".");
            }
        }
    }

    /// <summary>
    /// Checks that the A/D converter's aperture fits an SMU pulse.
    /// </summary>
    public static class SmuPulseApertureTimingInspector
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException when the aperture, the power line cycles of the
        /// high-speed A/D converter, is longer than the pulse it measures at the end of.
        /// </summary>
        public static void Inspect(ISetupContext context, AitHsPlc adc, SmuIvPulseSetup pulse) => Inspect(context, adc, pulse.Pulse.Width);

        /// <summary>
        /// As for a staircase sweep's pulse.
        /// </summary>
        public static void Inspect(ISetupContext context, AitHsPlc adc, MultiChannelIvPulseSetup pulse) => Inspect(context, adc, pulse.Width);

        private static void Inspect(ISetupContext context, AitHsPlc adc, double width)
        {
            double aperture = adc.Coeff / context.Cuio.LineFrequency;
            if (aperture > width)
            {
                throw new ArgumentOutOfRangeException(nameof(adc), aperture, "The aperture is longer than the pulse width " + width + ".");
            }
        }
    }

    /// <summary>
    /// Checks that an SMU can hold the peak of its pulses, where they are measured.
    /// </summary>
    public static class SmuPulsePeakTimingInspector
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for a width out of MinWidth to MaxWidth.
        /// </summary>
        public static void Inspect(ISetupContext context, MultiChannelIvPulseSetup pulse)
        {
            if (!(pulse.Width >= MultiChannelIvPulseSetup.MinWidth && pulse.Width <= MultiChannelIvPulseSetup.MaxWidth))
            {
                throw new ArgumentOutOfRangeException(nameof(pulse), pulse.Width, "The pulse width is out of " + MultiChannelIvPulseSetup.MinWidth + " to " + MultiChannelIvPulseSetup.MaxWidth + ".");
            }
        }
    }
}
