using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What the CMU measures at each step of a C-V sweep: the primary and the secondary parameter
    /// of the impedance model set, the frequency of the step, named FrequencyName, and the DC bias
    /// and the AC level the CMU applies, named by the CMU's name followed by ":Vdc" and ":Vac".
    /// </summary>
    public class CvSweepMonitorSetup : CmuChannelSetup, ICvSweepMonitorSetup
    {
        public const string FrequencyName = "Frequency";

        private Func<double> getFrequency;
        private CorrTraits.Models setting;
        private Func<CmuDescriptor, QualifiedDoubleRange> getDcBiasRange;
        private Func<CmuDescriptor, QualifiedDoubleRange> getAcLevelRange;
        private bool levelMonitored;

        /// <summary>
        /// Takes what gives the ranges the DC bias and the AC level monitors of a CMU run in.
        /// </summary>
        public void SetGettingMonitorLevel(Func<CmuDescriptor, QualifiedDoubleRange> getDcBiasRange, Func<CmuDescriptor, QualifiedDoubleRange> getAcLevelRange)
        {
            this.getDcBiasRange = getDcBiasRange;
            this.getAcLevelRange = getAcLevelRange;
        }

        /// <summary>
        /// Takes what gives the frequency of the step measured.
        /// </summary>
        public void SetGettingFrequency(Func<double> getFrequency) => this.getFrequency = getFrequency;

        public void SetImpedanceModeSetting(CorrTraits.Models setting) => this.setting = setting;

        /// <summary>
        /// Adds the frequency, then the DC bias and the AC level monitors with the ranges given
        /// for the CMU.
        /// </summary>
        public void CollectData(DatumDescriptorSet set)
        {
            set.Add(new DatumDescriptor(FrequencyName));
            MeasuredDatumDescriptor[] levels = Levels;
            levels[0].Range = getDcBiasRange(CmuDscr);
            levels[1].Range = getAcLevelRange(CmuDscr);
            set.Add(levels[0]);
            set.Add(levels[1]);
        }

        /// <summary>
        /// Takes the parameters of the impedance model, the frequency and the levels, as far as
        /// selected; the level monitor is on only when a level is selected.
        /// </summary>
        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            string[] names = CmuImpedanceModeSetup.GetNames(setting);
            foreach (MeasuredDatumDescriptor datum in new[] { new MeasuredDatumDescriptor(names[0], Channel, DatumType.Primary), new MeasuredDatumDescriptor(names[1], Channel, DatumType.Secondary) })
            {
                if (selection.IndexOf(datum) >= 0) { reader.Add(datum, datum.Read); }
            }
            DatumDescriptor frequency = new DatumDescriptor(FrequencyName);
            if (selection.IndexOf(frequency) >= 0) { reader.Add(frequency, record => new QualifiedDouble(getFrequency())); }
            levelMonitored = false;
            foreach (MeasuredDatumDescriptor level in Levels)
            {
                int index = selection.IndexOf(level);
                // The selection's own descriptor keeps the range collected.
                if (index >= 0) { reader.Add(selection[index], level.Read); levelMonitored = true; }
            }
            return reader;
        }

        /// <summary>
        /// Sets the binary data format, the level monitor and the C-V sweep of the CMU.
        /// </summary>
        public override void SetUp()
        {
            Context.Cuio.Write(DataRecordStream.Format);
            Context.Cuio.Write(new Lmn { Mode = levelMonitored ? Switch.On : Switch.Off });
            Context.Cuio.Write(new Mm { Mode = Mm.Modes.CvSweep, Channels = new ChannelCollection(new[] { Channel }) });
        }

        /// <summary>
        /// The DC bias and the AC level monitors of the CMU.
        /// </summary>
        private MeasuredDatumDescriptor[] Levels => new[] { new MeasuredDatumDescriptor(CmuName + ":Vdc", Channel, DatumType.DcBias), new MeasuredDatumDescriptor(CmuName + ":Vac", Channel, DatumType.AcLevel) };
    }
}
