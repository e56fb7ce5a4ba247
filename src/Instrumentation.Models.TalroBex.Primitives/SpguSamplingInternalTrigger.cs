namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Runs the pulse generator outputs with a sampling.
    /// </summary>
    public class SpguSamplingInternalTrigger : SpguInternalTrigger
    {
        public SpguSamplingInternalTrigger(ISetupContext context) : base(context)
        {
        }

        /// <summary>
        /// Probes the outputs and starts them, when there are any, before the bias and the sampling
        /// start.
        /// </summary>
        public void FixUp(MultiChannelBiasSetup bias, SmuSamplingSetup sampling)
        {
            Probe();
            Trigger();
        }
    }
}
