using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The primary sweep of a list sweep: before each trigger the control unit forces the next of
    /// its Values, or when Pulsed pulses to it from Base. Start and Stop are not used.
    /// </summary>
    public class SmuPrimaryListSweepSetup : SmuSweepSetup
    {
        private double[] values = new double[0];

        public SmuPrimaryListSweepSetup()
        {
            Count = 0;
        }

        /// <summary>
        /// True leaves the outputs on after the measurement.
        /// </summary>
        public bool BiasRetentive { get; set; }
        public bool Pulsed { get; set; }
        public double Base { get; set; }

        /// <summary>
        /// The values in the order forced; sets Count.
        /// </summary>
        public double[] Values
        {
            get { return values; }
            set { values = value; Count = value.Length; }
        }

        public bool InPulseSourced => Pulsed;

        public override double GetValue(int step) => values[step];

        /// <summary>
        /// Nothing to set up: each point is forced with its trigger.
        /// </summary>
        public override void SetUp()
        {
        }

        /// <summary>
        /// Forces the point, counted from 0.
        /// </summary>
        public ICommand[] Step(int step) => new[] { CreateBias(GetValue(step)).CreateCommand(Channel) };

        /// <summary>
        /// Among pulsed outputs, pulses the point from the base when Pulsed, else forces it; the
        /// channel's own command sets its pulse, so its place in the order of pulsed outputs needs
        /// none.
        /// </summary>
        public ICommand[] Step(int step, int order) => new[] { CreateBias(GetValue(step), Pulsed ? Base : null).CreateCommand(Channel) };

        public void CollectFirstSweepData(DatumDescriptorSet set) => CollectData(set);

        public override object Clone()
        {
            SmuPrimaryListSweepSetup copy = (SmuPrimaryListSweepSetup)base.Clone();
            copy.values = (double[])values.Clone();
            return copy;
        }

        /// <summary>
        /// The instrument sends the value each channel forced at the point.
        /// </summary>
        protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => record.Decode(channel, DatumType.Source);
    }
}
