using System.Collections.Generic;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// A list of channels, sent as channel numbers separated by commas.
    /// </summary>
    public class ChannelCollection
    {
        private List<Channel> channels;

        public ChannelCollection(Channel[] channels)
        {
            this.channels = new List<Channel>(channels);
        }

        public override string ToString() => string.Join(",", channels);
    }
}
