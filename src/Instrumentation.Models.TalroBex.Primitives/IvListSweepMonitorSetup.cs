using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What the instrument measures at each point of a list sweep: a spot measurement at the
    /// compliance side of the forced outputs, or at the peak of the pulse.
    /// </summary>
    public class IvListSweepMonitorSetup : IvSweepMonitorSetup, IIvListSweepMonitorSetup
    {
        public new enum Modes
        {
            Pulsed,
            Compliance,
        }

        public new Modes Mode { get; set; }

        protected override Mm.Modes MeasurementMode => Mode == Modes.Pulsed ? Mm.Modes.PulsedSpot : Mm.Modes.Spot;
    }
}
