using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The sources of a multi-channel sweep: the channels of the primary sequence step together,
    /// one step a record after each trigger, and an optional secondary sweep is forced a step at a
    /// time before each trigger.
    /// </summary>
    public class MultiChannelIvSweepSourceSetup : Setup, IMultiChannelIvSweepSourceSetup
    {
        public class Element
        {
            public SmuMultiChannelSweepSetup Sweep { get; set; } = new SmuMultiChannelSweepSetup();
        }

        public class PrimarySetup
        {
            private ISetupContext context;

            /// <summary>
            /// True leaves the outputs on after the measurement.
            /// </summary>
            public bool BiasRetentive { get; set; }
            public List<Element> Sequence { get; set; } = new List<Element>();

            /// <summary>
            /// Adds the columns of the sequence's first channel.
            /// </summary>
            public void CollectFirstSweepData(DatumDescriptorSet set) => PresetSweeps(context)[0].CollectData(set);

            /// <summary>
            /// Gives every channel the context, as the host adds them after the preset.
            /// </summary>
            internal List<SmuMultiChannelSweepSetup> PresetSweeps(ISetupContext context)
            {
                this.context = context;
                List<SmuMultiChannelSweepSetup> sweeps = Sequence.ConvertAll(element => element.Sweep);
                foreach (SmuMultiChannelSweepSetup sweep in sweeps) { sweep.Preset(context); }
                return sweeps;
            }
        }

        public class SecondarySetup
        {
            public SmuSecondarySweepSetup Sweep { get; set; } = new SmuSecondarySweepSetup();
        }

        public PrimarySetup Primary { get; set; } = new PrimarySetup();
        public SecondarySetup Secondary { get; set; } = new SecondarySetup();

        private List<SmuMultiChannelSweepSetup> Sweeps => Primary.PresetSweeps(Context);

        /// <summary>
        /// Presets the channels and the secondary sweep too.
        /// </summary>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Primary.PresetSweeps(context);
            Secondary.Sweep.Preset(context);
        }

        public override void SetUp() => SetUp(1);

        /// <summary>
        /// Sets the channels up in the order of the sequence from the order given; returns the
        /// next order.
        /// </summary>
        public int SetUp(int order)
        {
            foreach (SmuMultiChannelSweepSetup sweep in Sweeps) { sweep.SetUp(order++); }
            return order;
        }

        /// <summary>
        /// Throws ArgumentException when no channel sweeps or the channels differ in their count of
        /// steps, ArgumentOutOfRangeException for what a channel cannot force.
        /// </summary>
        public void Inspect()
        {
            List<SmuMultiChannelSweepSetup> sweeps = Sweeps;
            if (sweeps.Count == 0) { throw new ArgumentException("No channel sweeps.", nameof(Primary)); }
            foreach (SmuMultiChannelSweepSetup sweep in sweeps)
            {
                if (sweep.Count != sweeps[0].Count) { throw new ArgumentException("The channels differ in their count of steps.", nameof(Primary)); }
                sweep.Inspect();
            }
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.Inspect(); }
        }

        public void CollectData(DatumDescriptorSet set)
        {
            foreach (SmuMultiChannelSweepSetup sweep in Sweeps) { sweep.CollectData(set); }
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.CollectData(set); }
        }

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            foreach (SmuMultiChannelSweepSetup sweep in Sweeps) { sweep.SelectData(selection, reader); }
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.SelectData(selection, reader); }
            return reader;
        }

        /// <summary>
        /// The sources run on the auto range, which every output fits: nothing to confine.
        /// </summary>
        public void ConfineSourceRange()
        {
        }

        public override object Clone()
        {
            MultiChannelIvSweepSourceSetup copy = (MultiChannelIvSweepSourceSetup)base.Clone();
            copy.Primary = new PrimarySetup { BiasRetentive = Primary.BiasRetentive };
            foreach (Element element in Primary.Sequence) { copy.Primary.Sequence.Add(new Element { Sweep = (SmuMultiChannelSweepSetup)element.Sweep.Clone() }); }
            copy.Primary.PresetSweeps(Context);
            copy.Secondary = new SecondarySetup { Sweep = (SmuSecondarySweepSetup)Secondary.Sweep.Clone() };
            return copy;
        }
    }
}
