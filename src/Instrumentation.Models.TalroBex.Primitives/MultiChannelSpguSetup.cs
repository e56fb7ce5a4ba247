using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The pulse generator outputs of a measurement: their pulses, all with the same Period in s,
    /// and how long they run. With no pulse there is nothing to set up.
    /// </summary>
    public class MultiChannelSpguSetup : Setup, IMultiChannelSpguSetup
    {
        public double Period { get; set; } = 1e-3;
        public List<SpguPulseSetup> Pulses { get; set; } = new List<SpguPulseSetup>();
        public SpguRunControl RunControl { get; set; } = new SpguRunControl();

        /// <summary>
        /// How long the outputs run once started, in s; infinite for the free run.
        /// </summary>
        public double GetDuration()
        {
            if (RunControl.Effective == RunControl.Burst) { return RunControl.BurstCount * Period; }
            return RunControl.Effective == RunControl.Duration ? RunControl.DurationTime : double.PositiveInfinity;
        }

        public override void SetUp()
        {
            if (Pulses.Count == 0) { return; }
            Context.Cuio.Write(new Spper { Period = Period });
            foreach (SpguPulseSetup pulse in Pulses)
            {
                Channel channel = OutputOf(pulse);
                Context.Cuio.Write(new Spt { Channel = channel, Delay = pulse.Delay, Width = pulse.Width });
                Context.Cuio.Write(new Spv { Channel = channel, Base = pulse.Base, Peak = pulse.Peak });
            }
            Context.Cuio.Write(RunControl.CreateCommand());
        }

        public override object Clone()
        {
            MultiChannelSpguSetup copy = (MultiChannelSpguSetup)base.Clone();
            copy.Pulses = Pulses.ConvertAll(pulse => pulse.Clone());
            copy.RunControl = RunControl.Clone();
            return copy;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the unit is no pulse generator installed and
        /// unmasked, or has no such output.
        /// </summary>
        private Channel OutputOf(SpguPulseSetup pulse)
        {
            Spgu unit = Context.Configuration.Map[new ResourceDescriptor(pulse.SpguName)] as Spgu;
            if (unit == null) { throw new ArgumentOutOfRangeException(nameof(pulse.SpguName), pulse.SpguName, "Not a pulse generator."); }
            return unit.Output(pulse.Output);
        }
    }
}
