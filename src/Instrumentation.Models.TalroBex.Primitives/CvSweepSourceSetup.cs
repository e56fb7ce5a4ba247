using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The sources of a C-V sweep: the CMU's DC bias sweep, repeated at each frequency of the
    /// secondary sweep.
    /// </summary>
    public class CvSweepSourceSetup : Setup, ICvSweepSourceSetup
    {
        public class PrimarySetup
        {
            /// <summary>
            /// True leaves the outputs on after the measurement.
            /// </summary>
            public bool BiasRetentive { get; set; }
            public CmuDcBiasSweepSetup Sweep { get; set; } = new CmuDcBiasSweepSetup();

            /// <summary>
            /// The CMU that sweeps: the primary sweep itself.
            /// </summary>
            [XmlIgnore]
            public CmuDcBiasSweepSetup CmuSweep => Sweep;
        }

        public class SecondarySetup
        {
            public CmuFrequencySweepSetup Sweep { get; set; } = new CmuFrequencySweepSetup();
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
        /// Sets the bias sweep and the AC level up; the frequency is set step by step.
        /// </summary>
        public override void SetUp()
        {
            Primary.Sweep.SetUp();
            Secondary.Sweep.SetUp();
        }

        public void Inspect()
        {
            Primary.Sweep.Inspect();
            Secondary.Sweep.Inspect();
        }

        public void CollectData(DatumDescriptorSet set) => Primary.Sweep.CollectData(set);

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            Primary.Sweep.SelectData(selection, reader);
            return reader;
        }

        public override object Clone()
        {
            CvSweepSourceSetup copy = (CvSweepSourceSetup)base.Clone();
            copy.Primary = new PrimarySetup { BiasRetentive = Primary.BiasRetentive, Sweep = (CmuDcBiasSweepSetup)Primary.Sweep.Clone() };
            copy.Secondary = new SecondarySetup { Sweep = (CmuFrequencySweepSetup)Secondary.Sweep.Clone() };
            return copy;
        }
    }
}
