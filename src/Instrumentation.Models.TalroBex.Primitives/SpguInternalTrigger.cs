namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Starts and stops the pulse generator outputs with a measurement. Its setup has no channel,
    /// so it is never operative and each step does nothing.
    /// </summary>
    public class SpguInternalTrigger : Setup
    {
        private MultiChannelSpguSetup spgu;

        public SpguInternalTrigger(ISetupContext context) : base(context)
        {
        }

        /// <summary>
        /// True once Probe found pulse generator outputs to run.
        /// </summary>
        public bool Operative { get; private set; }
        /// <summary>
        /// True when the outputs run on after the measurement.
        /// </summary>
        public bool Retentive => false;
        /// <summary>
        /// True while retained outputs still run.
        /// </summary>
        public bool Retaining => false;

        public void Associate(MultiChannelSpguSetup spgu)
        {
            this.spgu = spgu;
        }

        public void Probe()
        {
            Operative = false;
        }

        public override void SetUp() => Trigger();

        public void Trigger()
        {
        }

        public void SetDown()
        {
        }

        public void Stop()
        {
        }
    }
}
