using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A CMU measuring at each frequency of Sequence in turn, with the AC signal of ACLevelValue
    /// V.
    /// </summary>
    public class CmuFrequencySweepSetup : CmuChannelSetup
    {
        public const double MinFrequency = 1e3;
        public const double MaxFrequency = 5e6;
        public const double MaxACLevel = 0.25;

        private int step;

        public double ACLevelValue { get; set; }
        public List<CmuFrequencySetup> Sequence { get; set; } = new List<CmuFrequencySetup>();

        [XmlIgnore]
        public IQualifiedDouble ACLevel => new QualifiedDouble(ACLevelValue);

        /// <summary>
        /// The frequency of the step set last.
        /// </summary>
        [XmlIgnore]
        public CmuFrequencySetup CurrentFrequencySetup => Sequence[step];

        public override void SetUp() => Context.Cuio.Write(new Acv { Channel = Channel, ACLevel = ACLevelValue });

        /// <summary>
        /// Sets the frequency of the step, counted from 0.
        /// </summary>
        public void Step(int step)
        {
            this.step = step;
            Context.Cuio.Write(new Fc { Channel = Channel, Frequency = Sequence[step].FrequencyValue });
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for no frequency, a frequency out of MinFrequency to
        /// MaxFrequency, or an AC level out of 0 to MaxACLevel.
        /// </summary>
        public void Inspect()
        {
            if (Sequence.Count == 0) { throw new ArgumentOutOfRangeException(nameof(Sequence), "No frequency is given."); }
            foreach (CmuFrequencySetup frequency in Sequence)
            {
                if (!(frequency.FrequencyValue >= MinFrequency && frequency.FrequencyValue <= MaxFrequency)) { throw new ArgumentOutOfRangeException(nameof(Sequence), frequency.FrequencyValue, "The frequency is out of " + MinFrequency + " to " + MaxFrequency + " Hz."); }
            }
            if (!(ACLevelValue >= 0 && ACLevelValue <= MaxACLevel)) { throw new ArgumentOutOfRangeException(nameof(ACLevel), ACLevelValue, "The AC level is out of 0 to " + MaxACLevel + " V."); }
        }

        public override object Clone()
        {
            CmuFrequencySweepSetup copy = (CmuFrequencySweepSetup)base.Clone();
            copy.Sequence = Sequence.ConvertAll(frequency => new CmuFrequencySetup { FrequencyValue = frequency.FrequencyValue });
            return copy;
        }
    }
}
