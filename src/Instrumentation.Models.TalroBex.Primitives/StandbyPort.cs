namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The port of a channel that stands by: its idle state is its standby output, so it stays
    /// biased. It wraps the port it replaced, which connects and damps it and comes back when
    /// standby ends.
    /// </summary>
    public class StandbyPort : ChannelUnitPort
    {
        private ChannelUnitPort port;
        private SetupIntrinsic bias;

        public StandbyPort(ChannelUnitPort port, SetupIntrinsic bias) : base(port)
        {
            this.port = port;
            this.bias = bias;
            Biased = true;
        }

        public ChannelUnitPort Port => port;

        public override void Activate(IControlUnitIO cuio) => port.Activate(cuio);

        public override void Damp(IControlUnitIO cuio) => port.Damp(cuio);

        /// <summary>
        /// Forces the standby output.
        /// </summary>
        public override void Idle(IControlUnitIO cuio) => cuio.Write(bias.CreateCommand(Channel));
    }
}
