using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What the CMU measures at each step of a C-V sweep: the primary and the secondary parameter
    /// of the impedance model set, and the frequency of the step, named FrequencyName.
    /// </summary>
    public class CvSweepMonitorSetup : CmuChannelSetup, ICvSweepMonitorSetup
    {
        public const string FrequencyName = "Frequency";

        private Func<double> getFrequency;
        private CorrTraits.Models setting;

        /// <summary>
        /// Takes the ranges the DC bias and the AC level monitors of a CMU run in; no level
        /// monitor is offered, so nothing asks for them.
        /// </summary>
        public void SetGettingMonitorLevel(Func<CmuDescriptor, QualifiedDoubleRange> getDcBiasRange, Func<CmuDescriptor, QualifiedDoubleRange> getAcLevelRange)
        {
        }

        /// <summary>
        /// Takes what gives the frequency of the step measured.
        /// </summary>
        public void SetGettingFrequency(Func<double> getFrequency) => this.getFrequency = getFrequency;

        public void SetImpedanceModeSetting(CorrTraits.Models setting) => this.setting = setting;

        public void CollectData(DatumDescriptorSet set) => set.Add(new DatumDescriptor(FrequencyName));

        /// <summary>
        /// Takes the parameters of the impedance model and the frequency, as far as selected.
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
            return reader;
        }

        /// <summary>
        /// Sets the binary data format and the C-V sweep of the CMU.
        /// </summary>
        public override void SetUp()
        {
            Context.Cuio.Write(DataRecordStream.Format);
            Context.Cuio.Write(new Mm { Mode = Mm.Modes.CvSweep, Channels = new ChannelCollection(new[] { Channel }) });
        }
    }
}
