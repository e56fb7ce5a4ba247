using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Puts the ports of a set-up N1258A selector behind it: the port of its SMU input drives the
    /// selector output, which the HV and HC SMU inputs share.
    /// </summary>
    public class AgN1258ASelectorPortWrapperProvider
    {
        private AgN1258ASelector selector;

        public AgN1258ASelectorPortWrapperProvider(AgN1258ASelector selector)
        {
            this.selector = selector;
        }

        public ChannelUnitPort Wrap(ChannelUnitPort port)
        {
            return port != null && port.Channel.Equals(selector.OutputChannel) ? new AgN1258ASelectorPort(port, selector.SubordinateChannels) : port;
        }

        public bool IsSubordinate(ChannelUnitPort port) => Array.IndexOf(selector.SubordinateChannels, port.Channel) >= 0;
    }

    /// <summary>
    /// The selector output as its SMU input's port: damping or idling it also damps or idles the
    /// subordinate inputs, which reach the device through the same output.
    /// </summary>
    public class AgN1258ASelectorPort : ChannelUnitPort
    {
        private ChannelUnitPort port;
        private Channel[] subordinateChannels;

        public AgN1258ASelectorPort(ChannelUnitPort port, Channel[] subordinateChannels) : base(port.Channel, port.retention)
        {
            this.port = port;
            this.subordinateChannels = subordinateChannels;
        }

        public override void Damp(IControlUnitIO cuio)
        {
            port.Damp(cuio);
            if (subordinateChannels.Length > 0) { cuio.Write(new Dz { Channels = new ChannelCollection(subordinateChannels) }); }
        }

        public override void Idle(IControlUnitIO cuio)
        {
            port.Idle(cuio);
            if (subordinateChannels.Length > 0) { cuio.Write(new Cl { Channels = new ChannelCollection(subordinateChannels) }); }
        }
    }
}
