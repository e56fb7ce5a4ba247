using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The output port of a channel. A port a measurement leaves biased is retained, so that the
    /// next idle brings it down first.
    /// </summary>
    public class ChannelUnitPort
    {
        private Channel channel;
        /// <summary>
        /// Given by the port map a port is registered in.
        /// </summary>
        internal ChannelUnitPortCollection retention;

        public ChannelUnitPort(Channel channel, ChannelUnitPortCollection retention)
        {
            this.channel = channel;
            this.retention = retention;
        }

        /// <summary>
        /// A port of the same channel, retention and selector port, to replace the port given.
        /// </summary>
        protected ChannelUnitPort(ChannelUnitPort port) : this(port.channel, port.retention)
        {
            SelectorPort = port.SelectorPort;
        }

        public Channel Channel => channel;
        /// <summary>
        /// The selector port the channel goes through; null when there is none.
        /// </summary>
        public object SelectorPort { get; set; }
        /// <summary>
        /// True while the port must keep its output, as a standby port does.
        /// </summary>
        public bool Biased { get; set; }

        public static bool IsBiased(ChannelUnitPort[] ports)
        {
            foreach (ChannelUnitPort port in ports)
            {
                if (port != null && port.Biased) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Adds the port to the context's retention.
        /// </summary>
        public void Retain() => retention.Add(this);

        /// <summary>
        /// Connects the port.
        /// </summary>
        public virtual void Activate(IControlUnitIO cuio)
        {
            cuio.Write(new Cnx { Channels = new ChannelCollection(new Channel[] { channel }) });
        }

        /// <summary>
        /// Brings the output down to 0 V.
        /// </summary>
        public virtual void Damp(IControlUnitIO cuio)
        {
            cuio.Write(new Dz { Channels = new ChannelCollection(new Channel[] { channel }) });
        }

        /// <summary>
        /// Disconnects the port.
        /// </summary>
        public virtual void Idle(IControlUnitIO cuio)
        {
            cuio.Write(new Cl { Channels = new ChannelCollection(new Channel[] { channel }) });
        }
    }

    public class ChannelUnitPortCollection
    {
        private List<ChannelUnitPort> ports = new List<ChannelUnitPort>();

        public int Count
        {
            get { lock (ports) { return ports.Count; } }
        }

        public ChannelUnitPort this[int index]
        {
            get { lock (ports) { return ports[index]; } }
        }

        public void Add(ChannelUnitPort port)
        {
            lock (ports) { ports.Add(port); }
        }

        public void Clear()
        {
            lock (ports) { ports.Clear(); }
        }
    }

    /// <summary>
    /// The port of each channel.
    /// </summary>
    public class ChannelUnitPortMap
    {
        private Dictionary<Channel, ChannelUnitPort> ports = new Dictionary<Channel, ChannelUnitPort>();
        private List<Channel> order = new List<Channel>();
        private ChannelUnitPortCollection retention;

        public ChannelUnitPortMap(ChannelUnitPortCollection retention)
        {
            this.retention = retention;
        }

        /// <summary>
        /// Null for a channel that has no port. A port set here retains into the map's retention.
        /// </summary>
        public ChannelUnitPort this[Channel channel]
        {
            get { return ports.TryGetValue(channel, out ChannelUnitPort port) ? port : null; }
            set
            {
                if (!ports.ContainsKey(channel)) { order.Add(channel); }
                if (value != null) { value.retention = retention; }
                ports[channel] = value;
            }
        }

        public ChannelUnitPort[] ToArray() => order.ConvertAll(channel => ports[channel]).ToArray();
    }
}
