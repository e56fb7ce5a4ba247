using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the period of the pulse generator outputs, in s.
    /// </summary>
    public class Spper : Command
    {
        public Spper() : base("SPPER")
        {
        }

        public double Period { get; set; }

        protected override object[] GetParameters() => new object[] { Period };
    }

    /// <summary>
    /// Sets the delay from the start of each period and the width of a pulse generator output's
    /// pulse, in s.
    /// </summary>
    public class Spt : Command
    {
        public Spt() : base("SPT")
        {
        }

        public Channel Channel { get; set; }
        public double Delay { get; set; }
        public double Width { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Delay, Width };
    }

    /// <summary>
    /// Sets the base and the peak voltage of a pulse generator output's pulse, in V.
    /// </summary>
    public class Spv : Command
    {
        public Spv() : base("SPV")
        {
        }

        public Channel Channel { get; set; }
        public double Base { get; set; }
        public double Peak { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Base, Peak };
    }

    /// <summary>
    /// Sets how long the pulse generator outputs run once started: freely until stopped, for a
    /// count of pulses, or for a duration in s; the condition is the count or the duration.
    /// </summary>
    public class Sprm : Command
    {
        public enum Modes
        {
            Free = 0,
            Count = 1,
            Duration = 2,
        }

        public Sprm() : base("SPRM")
        {
        }

        public Modes Mode { get; set; }
        /// <summary>
        /// Null for the free run.
        /// </summary>
        public double? Condition { get; set; }

        protected override object[] GetParameters() => new object[] { Mode, Condition };
    }

    /// <summary>
    /// Starts the pulse generator outputs set up.
    /// </summary>
    public class Srp : Command
    {
        public Srp() : base("SRP")
        {
        }
    }

    /// <summary>
    /// Stops the pulse generator outputs.
    /// </summary>
    public class Spp : Command
    {
        public Spp() : base("SPP")
        {
        }
    }

    /// <summary>
    /// Answers whether the pulse generator outputs run, and the count of pulses since their start.
    /// </summary>
    public class SpstQ : Command
    {
        public SpstQ() : base("SPST?")
        {
        }
    }

    public class SpstQR
    {
        private bool running;
        private long pulses;

        private SpstQR(bool running, long pulses)
        {
            this.running = running;
            this.pulses = pulses;
        }

        public bool Running => running;
        public long Pulses => pulses;

        /// <summary>
        /// The reply is the status, 1 running or 0 stopped, and the count of pulses.
        /// </summary>
        public static SpstQR Parse(string response)
        {
            string[] fields = response.Trim().Split(',');
            return new SpstQR(fields[0] == "1", long.Parse(fields[1], CultureInfo.InvariantCulture));
        }
    }
}
