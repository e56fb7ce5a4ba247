using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The timing of the SMU pulses of a staircase sweep, in s: the hold before the first pulse,
    /// which the sweep timing gives, and the pulse's width and period, NaN for the shortest the
    /// instrument can take. Only an enabled pulse is set up.
    /// </summary>
    public class SmuIvPulseSetup : Setup, ISmuIvPulseSetup
    {
        public class PulseSetting
        {
            public bool Enabled { get; set; }
            public double Width { get; set; } = 0.05;
            public double Period { get; set; } = double.NaN;
        }

        public PulseSetting Pulse { get; set; } = new PulseSetting();
        public double Hold { get; set; }

        public override void SetUp()
        {
            if (Pulse.Enabled) { Context.Cuio.Write(new Pt { Hold = Hold, Width = Pulse.Width, Period = double.IsNaN(Pulse.Period) ? null : Pulse.Period }); }
        }

        public override object Clone()
        {
            SmuIvPulseSetup copy = (SmuIvPulseSetup)base.Clone();
            copy.Pulse = new PulseSetting { Enabled = Pulse.Enabled, Width = Pulse.Width, Period = Pulse.Period };
            return copy;
        }
    }
}
