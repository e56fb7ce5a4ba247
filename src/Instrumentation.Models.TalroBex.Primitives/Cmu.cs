using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A capacitance measurement unit. Its channel is stored as XML with the calibration it
    /// belongs to.
    /// </summary>
    public abstract class Cmu : ChannelUnit
    {
        protected Cmu(Channel channel, ModuleSlot slot, string model, string revision) : base(channel, slot, model, revision)
        {
        }

        public Channel ChannelIO
        {
            get { return Channel; }
            set { SetChannel(value); }
        }
    }

    /// <summary>
    /// The multi-frequency CMU.
    /// </summary>
    public class MfCmu : Cmu
    {
        public MfCmu() : this(new Channel(), null, "MFCMU", null)
        {
        }

        public MfCmu(Channel channel, ModuleSlot slot, string model, string revision) : base(channel, slot, model, revision)
        {
        }
    }

    /// <summary>
    /// The multi-frequency CMU reached through the SMU CMU unify unit.
    /// </summary>
    public class ScuuMfCmu : MfCmu
    {
    }

    public static class ChannelUnitComparer
    {
        /// <summary>
        /// Orders units by channel number; 0 means the same channel.
        /// </summary>
        public static int CompareChannel(ChannelUnit a, ChannelUnit b) => a.Channel.Code.CompareTo(b.Channel.Code);
    }
}
