namespace Agilent.B1500.Instrumentation.Models.Generic.Intrinsics
{
    /// <summary>
    /// A command parameter sent as an integer code; two parameters of one type with the same code
    /// are equal.
    /// </summary>
    public abstract class IntegralAsciiCommandParameter
    {
        private int code;

        protected IntegralAsciiCommandParameter(int code)
        {
            this.code = code;
        }

        public int Code => code;

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && ((IntegralAsciiCommandParameter)obj).code == code;
        public override int GetHashCode() => code;
        public override string ToString() => code.ToString();
    }
}
