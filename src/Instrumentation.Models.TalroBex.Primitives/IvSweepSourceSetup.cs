using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The sources of a staircase sweep: the primary sweep with an optional synchronous sweep, and an
    /// optional secondary sweep.
    /// </summary>
    public class IvSweepSourceSetup : Setup, IIvSweepSourceSetup
    {
        public class PrimarySetup
        {
            /// <summary>
            /// True leaves the outputs on after the measurement.
            /// </summary>
            public bool BiasRetentive { get; set; }
            public SmuPrimarySweepSetup Sweep { get; set; } = new SmuPrimarySweepSetup();
        }

        public class SecondarySetup
        {
            public SmuSecondarySweepSetup Sweep { get; set; } = new SmuSecondarySweepSetup();
        }

        public PrimarySetup Primary { get; set; } = new PrimarySetup();
        public SecondarySetup Secondary { get; set; } = new SecondarySetup();

        /// <summary>
        /// Presets both sweeps too.
        /// </summary>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Primary.Sweep.Preset(context);
            Secondary.Sweep.Preset(context);
        }

        /// <summary>
        /// Sets the primary sweep up with its synchronous sweep; the secondary is forced step by step.
        /// </summary>
        public override void SetUp() => Primary.Sweep.SetUp();

        public void Inspect()
        {
            Primary.Sweep.Inspect();
            if (Primary.Sweep.Synchronous.Enabled) { Primary.Sweep.Synchronous.Inspect(); }
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.Inspect(); }
        }

        public void CollectData(DatumDescriptorSet set)
        {
            Primary.Sweep.CollectData(set);
            if (Primary.Sweep.Synchronous.Enabled) { Primary.Sweep.Synchronous.CollectData(set); }
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.CollectData(set); }
        }

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            Primary.Sweep.SelectData(selection, reader);
            if (Primary.Sweep.Synchronous.Enabled) { Primary.Sweep.Synchronous.SelectData(selection, reader); }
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
            IvSweepSourceSetup copy = (IvSweepSourceSetup)base.Clone();
            copy.Primary = new PrimarySetup { BiasRetentive = Primary.BiasRetentive, Sweep = (SmuPrimarySweepSetup)Primary.Sweep.Clone() };
            copy.Secondary = new SecondarySetup { Sweep = (SmuSecondarySweepSetup)Secondary.Sweep.Clone() };
            return copy;
        }
    }
}
