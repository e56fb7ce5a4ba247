using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Asks for one entry of the phase compensation tables of a CMU channel: the one of the AC
    /// level, frequency and impedance range given. Extended command mode only.
    /// </summary>
    public class XxAdjDataQ6 : Command
    {
        public XxAdjDataQ6(Channel channel, double level, double frequency, double range) : base("XXADJDATA?6")
        {
            Channel = channel;
            Level = level;
            Frequency = frequency;
            Range = range;
        }

        public Channel Channel { get; set; }
        public double Level { get; set; }
        public double Frequency { get; set; }
        public double Range { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Level, Frequency, Range };
    }

    /// <summary>
    /// The reply <c>gain,phase</c>: the factor and the angle, in radians, the entry corrects by.
    /// </summary>
    public class XxAdjDataQ6R
    {
        private double gain;
        private double phase;

        private XxAdjDataQ6R(double gain, double phase)
        {
            this.gain = gain;
            this.phase = phase;
        }

        public double Gain => gain;
        public double Phase => phase;

        public static XxAdjDataQ6R Parse(string[] response)
        {
            return new XxAdjDataQ6R(double.Parse(response[0], NumberStyles.Float, CultureInfo.InvariantCulture), double.Parse(response[1], NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Sets one entry of the phase compensation tables; extended command mode only. Its
    /// properties are stored as XML.
    /// </summary>
    public class XxAdjData6 : Command
    {
        public XxAdjData6() : base("XXADJDATA6")
        {
        }

        public XxAdjData6(XxAdjDataQ6 query, XxAdjDataQ6R response) : this()
        {
            Channel = query.Channel;
            Level = query.Level;
            Frequency = query.Frequency;
            Range = query.Range;
            Gain = response.Gain;
            Phase = response.Phase;
        }

        public Channel Channel { get; set; }
        public double Level { get; set; }
        public double Frequency { get; set; }
        public double Range { get; set; }
        public double Gain { get; set; }
        public double Phase { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Level, Frequency, Range, Gain, Phase };
    }
}
