using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Takes the oldest error from the instrument's error queue.
    /// </summary>
    public class ErrQ : Command
    {
        public ErrQ() : base("ERR?")
        {
        }
    }

    /// <summary>
    /// The reply <c>code,"message"</c>; code 0 means the queue is empty.
    /// </summary>
    public class ErrQR
    {
        private int code;
        private string message;

        private ErrQR(int code, string message)
        {
            this.code = code;
            this.message = message;
        }

        public int Code => code;
        public string Message => message;

        public static ErrQR Parse(string response)
        {
            string[] parts = response.Trim().Split(new char[] { ',' }, 2);
            string message = parts.Length > 1 ? parts[1].Trim().Trim('"') : "";
            return new ErrQR(int.Parse(parts[0], CultureInfo.InvariantCulture), message);
        }
    }
}
