namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// A command whose parameters are a list of channels.
    /// </summary>
    public abstract class ChannelListCommand : Command
    {
        protected ChannelListCommand(string mnemonic) : base(mnemonic)
        {
        }

        public ChannelCollection Channels { get; set; }

        protected override object[] GetParameters() => new object[] { Channels };
    }

    /// <summary>
    /// Disconnects the channels given, or every channel when none is given.
    /// </summary>
    public class Cl : ChannelListCommand
    {
        public Cl() : base("CL")
        {
        }
    }

    /// <summary>
    /// Connects the channels given.
    /// </summary>
    public class Cnx : ChannelListCommand
    {
        public Cnx() : base("CNX")
        {
        }

        public Cnx(params Channel[] channels) : this()
        {
            Channels = new ChannelCollection(channels);
        }
    }

    /// <summary>
    /// Enables the channels given.
    /// </summary>
    public class Cn : ChannelListCommand
    {
        public Cn(params Channel[] channels) : base("CN")
        {
            Channels = new ChannelCollection(channels);
        }
    }

    /// <summary>
    /// Sets the channels given to 0 V.
    /// </summary>
    public class In : ChannelListCommand
    {
        public In() : base("IN")
        {
        }

        public In(params Channel[] channels) : this()
        {
            Channels = new ChannelCollection(channels);
        }
    }

    /// <summary>
    /// Brings the output of the channels given down to 0 V and keeps their setting.
    /// </summary>
    public class Dz : ChannelListCommand
    {
        public Dz() : base("DZ")
        {
        }
    }

    /// <summary>
    /// Answers 1 when every output is at 0 V, else 0.
    /// </summary>
    public class WzQ : Command
    {
        public WzQ() : base("WZ?")
        {
        }
    }

    /// <summary>
    /// Switches the series resistor of a channel.
    /// </summary>
    public class Ssrx : Command
    {
        public Ssrx() : base("SSRX")
        {
        }

        public Channel Channel { get; set; }
        public Switch SeriesResistor { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, SeriesResistor };
    }
}
