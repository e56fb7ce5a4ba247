using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// What the digital I/O port is used for: plain digital I/O (mode 0) or the control of one
    /// accessory, one bit each.
    /// </summary>
    public class DigitalPortMode
    {
        public static readonly DigitalPortMode DigitalIO = new DigitalPortMode(0);
        public static readonly DigitalPortMode AgN1258ASelectorControl = new DigitalPortMode(1);

        private int code;

        private DigitalPortMode(int code)
        {
            this.code = code;
        }

        /// <summary>
        /// True when the mode a query answered is this one.
        /// </summary>
        public bool Test(int mode) => code == 0 ? mode == 0 : (mode & code) != 0;

        public override string ToString() => code.ToString();
    }

    /// <summary>
    /// Asks for the digital I/O port mode.
    /// </summary>
    public class ErmodQ : Command
    {
        public ErmodQ() : base("ERMOD?")
        {
        }
    }

    public class ErmodQR
    {
        private int mode;

        private ErmodQR(int mode)
        {
            this.mode = mode;
        }

        public int Mode => mode;

        public static ErmodQR Parse(string response) => new ErmodQR(int.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Releases the input assignments of the selector on the digital I/O port.
    /// </summary>
    public class Erhpa : Command
    {
        public Erhpa() : base("ERHPA")
        {
        }
    }
}
