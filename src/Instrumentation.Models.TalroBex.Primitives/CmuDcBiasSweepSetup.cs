using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A CMU stepping its DC bias from StartValue to StopValue in Count equal steps, in V. Its
    /// datum is the bias of each step, named by the CMU's name followed by ":V".
    /// </summary>
    public class CmuDcBiasSweepSetup : CmuChannelSetup
    {
        public const int MaxCount = 1001;
        public const double MaxBias = 25;

        public double StartValue { get; set; }
        public double StopValue { get; set; }
        public int Count { get; set; } = 1;

        [XmlIgnore]
        public IQualifiedDouble Start => new QualifiedDouble(StartValue);
        [XmlIgnore]
        public IQualifiedDouble Stop => new QualifiedDouble(StopValue);

        /// <summary>
        /// The instrument sends the bias forced at each step.
        /// </summary>
        private MeasuredDatumDescriptor Bias => new MeasuredDatumDescriptor(CmuName + ":V", Channel, DatumType.Source);

        public override void SetUp() => Context.Cuio.Write(new Wdcv { Channel = Channel, Start = StartValue, Stop = StopValue, Steps = Count });

        public void CollectData(DatumDescriptorSet set) => set.Add(Bias);

        public void SelectData(DatumDescriptorSet selection, DataRecordReader reader)
        {
            MeasuredDatumDescriptor bias = Bias;
            if (selection.IndexOf(bias) >= 0) { reader.Add(bias, bias.Read); }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a count out of 1 to MaxCount or a bias beyond
        /// MaxBias.
        /// </summary>
        public void Inspect()
        {
            if (Count < 1 || Count > MaxCount) { throw new ArgumentOutOfRangeException(nameof(Count), Count, "The count of steps is out of 1 to " + MaxCount + "."); }
            if (Math.Abs(StartValue) > MaxBias || Math.Abs(StopValue) > MaxBias) { throw new ArgumentOutOfRangeException(nameof(Start), "The bias is beyond " + MaxBias + " V."); }
        }
    }
}
