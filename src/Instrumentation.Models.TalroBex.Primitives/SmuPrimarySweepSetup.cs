using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The primary sweep: the instrument steps it, one step a record, after each trigger; when
    /// PrimaryPulsed it pulses to each step from Base.
    /// </summary>
    public class SmuPrimarySweepSetup : SmuSweepSetup
    {
        /// <summary>
        /// A second SMU stepping from Start to Stop together with the primary sweep, forced and
        /// measured at each of its steps; it pulses from Base when the primary sweep does.
        /// </summary>
        public class SynchronousSweep : SmuSourceSetup
        {
            public bool Enabled { get; set; }
            public double Start { get; set; }
            public double Stop { get; set; }
            public double Base { get; set; }

            public override void SetUp() => SetUp(false);

            /// <summary>
            /// Sets the sweep up, pulsed from the base or not.
            /// </summary>
            public void SetUp(bool pulsed)
            {
                SmuSynchronousSweep sweep = CurrentForced ? new Wsi() : new Wsv();
                sweep.Channel = Channel;
                sweep.Start = Start;
                sweep.Stop = Stop;
                sweep.Compliance = Math.Abs(Compliance);
                sweep.Base = pulsed ? Base : null;
                Context.Cuio.Write(sweep);
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException when the SMU cannot force the start or the stop,
            /// which bound every step between, with the compliance.
            /// </summary>
            public void Inspect()
            {
                Inspect(Start);
                Inspect(Stop);
            }

            protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => record.Decode(channel, DatumType.Source);
        }

        public SynchronousSweep Synchronous { get; set; } = new SynchronousSweep();
        public bool PrimaryPulsed { get; set; }
        public double Base { get; set; }
        /// <summary>
        /// The synchronous sweep pulses when the primary does.
        /// </summary>
        public bool SynchronousPulsed => Synchronous.Enabled && PrimaryPulsed;

        /// <summary>
        /// Presets the synchronous sweep too.
        /// </summary>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Synchronous.Preset(context);
        }

        /// <summary>
        /// Sets the sweep up, and the synchronous sweep after it when enabled.
        /// </summary>
        public override void SetUp()
        {
            SmuSweep sweep = PrimaryPulsed ? (CurrentForced ? new Pwi { Base = Base } : new Pwv { Base = Base }) : CurrentForced ? new Wi() : new Wv();
            sweep.Channel = Channel;
            sweep.Start = Start;
            sweep.Stop = Stop;
            sweep.Steps = Count;
            sweep.Compliance = Math.Abs(Compliance);
            Context.Cuio.Write(sweep);
            if (Synchronous.Enabled) { Synchronous.SetUp(PrimaryPulsed); }
        }

        public override object Clone()
        {
            SmuPrimarySweepSetup copy = (SmuPrimarySweepSetup)base.Clone();
            copy.Synchronous = (SynchronousSweep)Synchronous.Clone();
            return copy;
        }

        /// <summary>
        /// The instrument sends the value forced at each step.
        /// </summary>
        protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => record.Decode(channel, DatumType.Source);
    }
}
