namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Masks an error code (0 masks none) and switches the reporting of errors.
    /// </summary>
    public class Errmsk : Command
    {
        public enum ErrorReports
        {
            Off = 0,
            On = 1,
        }

        public Errmsk(int code) : base("ERRMSK")
        {
            Code = code;
        }

        public int Code { get; set; }
        public ErrorReports ErrorReport { get; set; }

        protected override object[] GetParameters() => new object[] { Code, ErrorReport };
    }

    /// <summary>
    /// Service parameter 3, taken only in extended command mode: the transfer of measured data in
    /// bulk or normally.
    /// </summary>
    public class XxParam3 : Command
    {
        public enum Mode
        {
            Normal = 0,
            Bulk = 1,
        }

        public XxParam3(Mode mode) : base("XXPARAM3")
        {
            Transfer = mode;
        }

        public Mode Transfer { get; set; }

        protected override object[] GetParameters() => new object[] { Transfer };
    }
}
