using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A constant output of an SMU with its compliance, or, as the bias of a measurement, a pulse to
    /// it from a base. Source and Compliance keep copies of the values given; XML stores them as
    /// SourceValue and ComplianceValue.
    /// </summary>
    public abstract class SmuStepBiasIntrinsic : SetupIntrinsic
    {
        private Smu smu;

        public double SourceValue { get; set; }
        public double ComplianceValue { get; set; }
        /// <summary>
        /// The base the output pulses from, given by the setup of a measurement; null keeps the
        /// output constant, as a standby output always is.
        /// </summary>
        [XmlIgnore]
        public double? PulseBase { get; internal set; }
        /// <summary>
        /// The same pulse serves the staircase, list and multi-channel sweeps.
        /// </summary>
        public bool Pulsed => PulseBase != null;
        public bool MultiChannelPulsed => Pulsed;

        [XmlIgnore]
        public IQualifiedDouble Source
        {
            get { return new QualifiedDouble(SourceValue); }
            set { SourceValue = value.Value; }
        }

        [XmlIgnore]
        public IQualifiedDouble Compliance
        {
            get { return new QualifiedDouble(ComplianceValue); }
            set { ComplianceValue = value.Value; }
        }

        /// <summary>
        /// The SMU whose limits the values must keep.
        /// </summary>
        [XmlIgnore]
        public Smu Smu
        {
            get { return smu; }
            set { smu = value; }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the SMU cannot force the source, or when the
        /// compliance is 0 or beyond what the SMU allows at that source.
        /// </summary>
        public void Inspect()
        {
            double max = GetMaxSource(smu.Traits);
            if (Math.Abs(SourceValue) > max)
            {
                throw new ArgumentOutOfRangeException(nameof(Source), SourceValue, "The source is beyond " + max + ".");
            }
            max = GetMaxCompliance(smu.Traits, SourceValue);
            if (ComplianceValue == 0 || Math.Abs(ComplianceValue) > max)
            {
                throw new ArgumentOutOfRangeException(nameof(Compliance), ComplianceValue, "The compliance is 0 or beyond " + max + ".");
            }
        }

        protected abstract double GetMaxSource(SmuTraits traits);
        protected abstract double GetMaxCompliance(SmuTraits traits, double source);
    }

    /// <summary>
    /// A voltage with a current compliance.
    /// </summary>
    public class SmuVStepBiasIntrinsic : SmuStepBiasIntrinsic
    {
        public override ICommand CreateCommand(Channel channel) => Pulsed ? new Pv { Channel = channel, Base = PulseBase.Value, Pulse = SourceValue, Compliance = Math.Abs(ComplianceValue) } : new Dv { Channel = channel, Output = SourceValue, Compliance = Math.Abs(ComplianceValue) };

        protected override double GetMaxSource(SmuTraits traits) => traits.GetMaxVsFor(0);
        protected override double GetMaxCompliance(SmuTraits traits, double source) => traits.GetMaxIsFor(source);
    }

    /// <summary>
    /// A current with a voltage compliance.
    /// </summary>
    public class SmuIStepBiasIntrinsic : SmuStepBiasIntrinsic
    {
        public override ICommand CreateCommand(Channel channel) => Pulsed ? new Pi { Channel = channel, Base = PulseBase.Value, Pulse = SourceValue, Compliance = Math.Abs(ComplianceValue) } : new Di { Channel = channel, Output = SourceValue, Compliance = Math.Abs(ComplianceValue) };

        protected override double GetMaxSource(SmuTraits traits) => traits.GetMaxIsFor(0);
        protected override double GetMaxCompliance(SmuTraits traits, double source) => traits.GetMaxVsFor(source);
    }
}
