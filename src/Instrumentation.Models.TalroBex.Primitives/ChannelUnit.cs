using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A unit installed in a module slot, with the channel it answers on.
    /// </summary>
    public class ChannelUnit
    {
        private Channel channel;
        private ISlot slot;
        private string model;
        private string revision;

        public ChannelUnit(Channel channel, ModuleSlot slot, string model, string revision)
        {
            this.channel = channel;
            this.slot = slot;
            this.model = model;
            this.revision = revision;
        }

        public Channel Channel => channel;
        public ISlot Slot => slot;
        public string Model => model;
        public string Revision => revision;

        /// <summary>
        /// For a unit read back from XML.
        /// </summary>
        protected void SetChannel(Channel channel) => this.channel = channel;
    }
}
