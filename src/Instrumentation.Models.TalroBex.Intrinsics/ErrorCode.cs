namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// An instrument error number; equal codes are equal.
    /// </summary>
    public class ErrorCode
    {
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
