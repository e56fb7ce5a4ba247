namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// A channel number; 0 is no channel. Channels with the same number are equal.
    /// </summary>
    public class Channel
    {
        public static readonly Channel Null = new Channel(0);

        private int code;

        public Channel()
        {
        }

        private Channel(int code)
        {
            this.code = code;
        }

        /// <summary>
        /// Settable so that the channel round-trips through XML.
        /// </summary>
        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        public static Channel Decode(int code) => new Channel(code);

        public override bool Equals(object obj) => obj is Channel other && other.code == code;
        public override int GetHashCode() => code;
        public override string ToString() => code.ToString();
    }
}
