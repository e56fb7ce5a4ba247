using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The secondary sweep: forced a step at a time before each trigger of the primary sweep, or
    /// when Pulsed standing at Base and pulsing to the step at each measurement.
    /// </summary>
    public class SmuSecondarySweepSetup : SmuSweepSetup
    {
        private int step;

        public bool Enabled { get; set; }
        /// <summary>
        /// The same pulse serves the staircase, list and multi-channel sweeps.
        /// </summary>
        public bool Pulsed { get; set; }
        public bool MultiChannelPulsed => Pulsed;
        public double Base { get; set; }

        /// <summary>
        /// Forces or pulses the first step.
        /// </summary>
        public override void SetUp() => Step(0);

        /// <summary>
        /// Forces or pulses the step, counted from 0.
        /// </summary>
        public void Step(int step)
        {
            this.step = step;
            Context.Cuio.Write(CreateBias(GetValue(step), Pulsed ? Base : null).CreateCommand(Channel));
        }

        /// <summary>
        /// Forces or pulses the step; the channel's own command sets its pulse, which takes no
        /// place in the order of a multi-channel sweep's channels, so the order given is the next
        /// one.
        /// </summary>
        public int Step(int step, int order)
        {
            Step(step);
            return order;
        }

        /// <summary>
        /// The value of the step forced last.
        /// </summary>
        protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => new QualifiedDouble(GetValue(step));
    }
}
