using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The constant outputs held on other channels while a measurement runs.
    /// </summary>
    public class MultiChannelBiasSetup : Setup, IMultiChannelBiasSetup
    {
        private BiasSetupSequence sequence = new BiasSetupSequence();

        /// <summary>
        /// The biases, each with this setup's context, as the host adds them after the preset.
        /// </summary>
        public BiasSetupSequence Sequence
        {
            get
            {
                foreach (SmuIvBiasSetup bias in sequence) { bias.Preset(Context); }
                return sequence;
            }
            set { sequence = value; }
        }

        public override void SetUp()
        {
            foreach (SmuIvBiasSetup bias in Sequence) { bias.SetUp(); }
        }

        /// <summary>
        /// Sets the biases up among pulsed outputs; a bias, constant or pulsed by its own command,
        /// takes no place in their order, so the order given is the next one.
        /// </summary>
        public int SetUp(int order)
        {
            SetUp();
            return order;
        }

        public void Inspect()
        {
            foreach (SmuIvBiasSetup bias in Sequence) { bias.Inspect(); }
        }

        public void CollectData(DatumDescriptorSet set)
        {
            foreach (SmuIvBiasSetup bias in Sequence) { bias.CollectData(set); }
        }

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DataRecordReader reader = new DataRecordReader(Context);
            foreach (SmuIvBiasSetup bias in Sequence) { bias.SelectData(selection, reader); }
            return reader;
        }

        /// <summary>
        /// The biases run on the auto range, which every output fits: nothing to confine.
        /// </summary>
        public void ConfineSourceRange()
        {
        }

        public override object Clone()
        {
            MultiChannelBiasSetup copy = (MultiChannelBiasSetup)base.Clone();
            copy.Sequence = new BiasSetupSequence();
            foreach (SmuIvBiasSetup bias in Sequence) { copy.Sequence.Add((SmuIvBiasSetup)bias.Clone()); }
            return copy;
        }
    }
}
