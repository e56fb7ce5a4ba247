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
