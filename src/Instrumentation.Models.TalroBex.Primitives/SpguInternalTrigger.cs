using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Starts and stops the pulse generator outputs with a measurement. With no pulse set up it is
    /// not operative and starts and stops nothing.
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
        /// True when the outputs run on after the measurement to the end of their burst or
        /// duration, to be waited for instead of set down.
        /// </summary>
        public bool Retentive => Operative && spgu.RunControl.Effective != Sprm.Modes.Free;
        /// <summary>
        /// True while the outputs still run, as the pulse generator reports.
        /// </summary>
        public bool Retaining => Operative && SpstQR.Parse(Context.Cuio.QueryAsString(new SpstQ())).Running;

        public void Associate(MultiChannelSpguSetup spgu)
        {
            this.spgu = spgu;
        }

        public void Probe()
        {
            Operative = spgu.Pulses.Count > 0;
        }

        public override void SetUp() => Trigger();

        /// <summary>
        /// Starts the outputs, or queues the start while a queue is open.
        /// </summary>
        public void Trigger()
        {
            if (Operative) { Context.Cuio.Write(new Srp()); }
        }

        /// <summary>
        /// Stops the outputs; written behind the trigger, it acts when the measurement ends.
        /// </summary>
        public void SetDown()
        {
            if (Operative) { Context.Cuio.Write(new Spp()); }
        }

        public void Stop() => SetDown();
    }
}
