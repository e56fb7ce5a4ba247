namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Makes the port that replaces a channel's port when standby is switched on or off: a
    /// standby port for a channel that stands by, the port it wraps for every other.
    /// </summary>
    public class ChannelUnitPortProviderSet
    {
        public ChannelUnitPort CreateStandbyOn(SmuStepBiasIntrinsic bias, ChannelUnitPort port) => new StandbyPort(Unwrap(port), bias);
        public ChannelUnitPort CreateNonStandbyOn(ChannelUnit unit, ChannelUnitPort port) => Unwrap(port);
        public ChannelUnitPort CreateStandbyOff(ChannelUnit unit, ChannelUnitPort port) => Unwrap(port);
        public ChannelUnitPort CreateNonStandbyOff(ChannelUnit unit, ChannelUnitPort port) => Unwrap(port);

        private static ChannelUnitPort Unwrap(ChannelUnitPort port) => port is StandbyPort standby ? standby.Port : port;
    }
}
