using System.Collections.Generic;
using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Pairs two high-current SMUs as one: the master channel drives, the slave follows. Without
    /// channels it dissolves every pair.
    /// </summary>
    public class Pch : Command
    {
        public Pch() : base("PCH")
        {
        }

        public Pch(Channel master, Channel slave) : this()
        {
            Master = master;
            Slave = slave;
        }

        public Channel Master { get; set; }
        public Channel Slave { get; set; }
        public bool DissolvingAll => Master == null;

        protected override object[] GetParameters() => new object[] { Master, Slave };
    }

    /// <summary>
    /// Asks for the pairs.
    /// </summary>
    public class PchQ : Command
    {
        public PchQ() : base("PCH?")
        {
        }
    }

    /// <summary>
    /// The reply <c>master,slave;master,slave</c>, or <c>0</c> when there is no pair, which gives
    /// one dissolving Pch.
    /// </summary>
    public class PchQR
    {
        private List<Pch> configuration = new List<Pch>();

        public List<Pch> Configuration => configuration;

        public static PchQR Parse(string response)
        {
            PchQR result = new PchQR();
            if (response.Trim() == "0")
            {
                result.configuration.Add(new Pch());
                return result;
            }
            foreach (string pair in response.Trim().Split(';'))
            {
                string[] channels = pair.Split(',');
                result.configuration.Add(new Pch(Channel.Decode(int.Parse(channels[0], CultureInfo.InvariantCulture)), Channel.Decode(int.Parse(channels[1], CultureInfo.InvariantCulture))));
            }
            return result;
        }
    }
}
