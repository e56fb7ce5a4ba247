using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The primary sweep: the instrument steps it, one step a record, after each trigger.
    /// </summary>
    public class SmuPrimarySweepSetup : SmuSweepSetup
    {
        /// <summary>
        /// A sweep stepped together with the primary one; none is offered.
        /// </summary>
        public class SynchronousSweep
        {
            public bool Enabled => false;
        }

        public SynchronousSweep Synchronous { get; } = new SynchronousSweep();
        public bool PrimaryPulsed => false;
        public bool SynchronousPulsed => false;

        public override void SetUp()
        {
            SmuSweep sweep = CurrentForced ? new Wi() : new Wv();
            sweep.Channel = Channel;
            sweep.Start = Start;
            sweep.Stop = Stop;
            sweep.Steps = Count;
            sweep.Compliance = Math.Abs(Compliance);
            Context.Cuio.Write(sweep);
        }

        /// <summary>
        /// The instrument sends the value forced at each step.
        /// </summary>
        protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => record.Decode(channel, DatumType.Source);
    }
}
