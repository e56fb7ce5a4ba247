namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Adds a frequency, in Hz, to the correction frequency list of a CMU channel.
    /// </summary>
    public class CorrL : Command
    {
        public CorrL(Channel channel) : base("CORRL")
        {
            Channel = channel;
        }

        public CorrL(Channel channel, double frequency) : this(channel)
        {
            Frequency = frequency;
        }

        public Channel Channel { get; set; }
        public double Frequency { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Frequency };
    }

    /// <summary>
    /// Index 0 asks for the number of frequencies in the list, an index from 1 for that frequency.
    /// </summary>
    public class CorrLQ : Command
    {
        public CorrLQ(Channel channel, int index) : base("CORRL?")
        {
            Channel = channel;
            Index = index;
        }

        public Channel Channel { get; set; }
        public int Index { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Index == 0 ? null : (object)Index };
    }
}
