using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// An SMU forcing a voltage or a current with a compliance on the other. Its data are the
    /// forced value and the measured other one, named VName and IName, by default the SMU's name
    /// followed by ":V" and ":I".
    /// </summary>
    public abstract class SmuSourceSetup : Setup
    {
        /// <summary>
        /// The SMU by name, such as "SMU1".
        /// </summary>
        public string SmuName { get; set; }
        /// <summary>
        /// True forces a current, false a voltage.
        /// </summary>
        public bool CurrentForced { get; set; }
        public double Compliance { get; set; }
        public string VName { get; set; }
        public string IName { get; set; }

        /// <summary>
        /// The channel of the SMU; throws ArgumentOutOfRangeException when no such SMU is
        /// installed and unmasked.
        /// </summary>
        protected Channel Channel => Unit.Channel;

        private Smu Unit => Context.Configuration.Map[new ResourceDescriptor(SmuName)] as Smu ?? throw new ArgumentOutOfRangeException(nameof(SmuName), SmuName, "Not an SMU.");
        private string ForcedName => CurrentForced ? IName ?? SmuName + ":I" : VName ?? SmuName + ":V";
        private string MeasuredName => CurrentForced ? VName ?? SmuName + ":V" : IName ?? SmuName + ":I";
        private DatumType MeasuredType => CurrentForced ? DatumType.Voltage : DatumType.Current;

        /// <summary>
        /// Adds the forced and the measured column.
        /// </summary>
        public void CollectData(DatumDescriptorSet set)
        {
            set.Add(new DatumDescriptor(ForcedName));
            set.Add(new MeasuredDatumDescriptor(MeasuredName, Channel, MeasuredType));
        }

        /// <summary>
        /// Adds the columns of the selection that are this SMU's to the reader.
        /// </summary>
        public void SelectData(DatumDescriptorSet selection, DataRecordReader reader)
        {
            Channel channel = Channel;
            DatumDescriptor forced = new DatumDescriptor(ForcedName);
            if (selection.IndexOf(forced) >= 0) { reader.Add(forced, CreateForcedColumn(channel)); }
            MeasuredDatumDescriptor measured = new MeasuredDatumDescriptor(MeasuredName, channel, MeasuredType);
            if (selection.IndexOf(measured) >= 0) { reader.Add(measured, measured.Read); }
        }

        /// <summary>
        /// The force command of the value with the compliance, a pulse to it from the base when
        /// one is given.
        /// </summary>
        protected SmuStepBiasIntrinsic CreateBias(double value, double? pulseBase = null)
        {
            SmuStepBiasIntrinsic bias = CurrentForced ? new SmuIStepBiasIntrinsic() : new SmuVStepBiasIntrinsic();
            bias.SourceValue = value;
            bias.ComplianceValue = Compliance;
            bias.PulseBase = pulseBase;
            return bias;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the SMU cannot force the value with the
        /// compliance.
        /// </summary>
        protected void Inspect(double value)
        {
            SmuStepBiasIntrinsic bias = CreateBias(value);
            bias.Smu = Unit;
            bias.Inspect();
        }

        /// <summary>
        /// The forced value of the channel at the step of a record.
        /// </summary>
        protected abstract Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel);
    }
}
