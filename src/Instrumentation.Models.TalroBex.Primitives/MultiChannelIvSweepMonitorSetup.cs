using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What the instrument measures at each step of a multi-channel sweep; spot or pulsed, the
    /// channels given a base pulse from it, so one measurement mode serves both.
    /// </summary>
    public class MultiChannelIvSweepMonitorSetup : IvSweepMonitorSetup, IMultiChannelIvSweepMonitorSetup
    {
        public new enum Modes
        {
            Spot,
            Pulsed,
        }

        public new Modes Mode { get; set; }

        protected override Mm.Modes MeasurementMode => Mm.Modes.MultiChannelSweep;
    }
}
