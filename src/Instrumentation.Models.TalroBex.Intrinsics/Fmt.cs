namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Selects the data output format; Format13 sends each datum as 8 binary bytes.
    /// </summary>
    public class Fmt : Command
    {
        public enum Formats
        {
            Format1 = 1,
            Format13 = 13,
        }

        public enum Modes
        {
            Off = 0,
        }

        public Fmt() : base("FMT")
        {
        }

        public Formats Format { get; set; }
        public Modes Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Format, Mode };
    }
}
