using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The sources of a list sweep: the primary list and an optional secondary list.
    /// </summary>
    public class IvListSweepSourceSetup : Setup, IIvListSweepSourceSetup
    {
        public class SecondarySetup
        {
            public SmuSecondaryListSweepSetup Sweep { get; set; } = new SmuSecondaryListSweepSetup();
        }

        public SmuPrimaryListSweepSetup Primary { get; set; } = new SmuPrimaryListSweepSetup();
        public SecondarySetup Secondary { get; set; } = new SecondarySetup();

        /// <summary>
        /// Presets both lists too.
        /// </summary>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Primary.Preset(context);
            Secondary.Sweep.Preset(context);
        }

        /// <summary>
        /// Nothing to set up: the points are forced one at a time, the secondary a step at a time.
        /// </summary>
        public override void SetUp()
        {
        }

        public void Inspect()
        {
            Primary.Inspect();
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.Inspect(); }
        }

        public void CollectData(DatumDescriptorSet set)
        {
            Primary.CollectData(set);
            if (Secondary.Sweep.Enabled) { Secondary.Sweep.CollectData(set); }
        }

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            Primary.SelectData(selection, reader);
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
            IvListSweepSourceSetup copy = (IvListSweepSourceSetup)base.Clone();
            copy.Primary = (SmuPrimaryListSweepSetup)Primary.Clone();
            copy.Secondary = new SecondarySetup { Sweep = (SmuSecondaryListSweepSetup)Secondary.Sweep.Clone() };
            return copy;
        }
    }
}
