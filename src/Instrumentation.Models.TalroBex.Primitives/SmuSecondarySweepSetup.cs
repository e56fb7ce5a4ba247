using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The secondary sweep: forced a step at a time before each trigger of the primary sweep.
    /// </summary>
    public class SmuSecondarySweepSetup : SmuSweepSetup
    {
        private int step;

        public bool Enabled { get; set; }
        public bool Pulsed => false;
        public bool MultiChannelPulsed => false;

        /// <summary>
        /// Forces the first step.
        /// </summary>
        public override void SetUp() => Step(0);

        /// <summary>
        /// Forces the step, counted from 0.
        /// </summary>
        public void Step(int step)
        {
            this.step = step;
            Context.Cuio.Write(CreateBias(GetValue(step)).CreateCommand(Channel));
        }

        /// <summary>
        /// Forces the step; a constant output takes no place in the order of pulsed outputs, so
        /// the order given is the next one.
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
