namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// An instrument error number; equal codes are equal.
    /// </summary>
    public class ErrorCode
    {
        // The errors of the expanders on the digital I/O port.
        public const int HvceNotFound = 3050;
        public const int HvcuSelfTestFailed = 3051;
        public const int UhveNotFound = 3060;
        // The errors of the power fixture on the digital I/O port.
        public const int PowerFixtureNotFound = 3070;
        public const int UhcuSelfTestFailed = 3071;
        public const int PowerFixtureEepromCrcError = 3072;

        private int code;

        public ErrorCode(int code)
        {
            this.code = code;
        }

        public int Code => code;

        public override bool Equals(object obj) => obj is ErrorCode other && other.code == code;
        public override int GetHashCode() => code;
        public override string ToString() => code.ToString();
    }
}
