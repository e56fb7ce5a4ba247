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
        public static readonly DigitalPortMode PowerFixtureControl = new DigitalPortMode(2);
        public static readonly DigitalPortMode HvceControl = new DigitalPortMode(4);
        public static readonly DigitalPortMode UhveControl = new DigitalPortMode(8);
        public static readonly DigitalPortMode CmaControl = new DigitalPortMode(16);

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
    /// Turns the control of one accessory on the digital I/O port on or off.
    /// </summary>
    public class Ermod : Command
    {
        private DigitalPortMode mode;
        private Switch option;

        public Ermod(DigitalPortMode mode, Switch option) : base("ERMOD")
        {
            this.mode = mode;
            this.option = option;
        }

        protected override object[] GetParameters() => new object[] { mode, option };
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
    /// Assigns the SMU channels to the inputs of the selector on the digital I/O port, 0 for an
    /// input left free; without channels it releases every input.
    /// </summary>
    public class Erhpa : Command
    {
        public Erhpa() : base("ERHPA")
        {
        }

        public Channel HvSmu { get; set; }
        public Channel HcSmu { get; set; }
        public Channel Smu { get; set; }

        protected override object[] GetParameters() => new object[] { HvSmu, HcSmu, Smu };
    }

    /// <summary>
    /// Switches the status LED of the selector on the digital I/O port.
    /// </summary>
    public class Erhpl : Command
    {
        private Switch led;

        public Erhpl(Switch led) : base("ERHPL")
        {
            this.led = led;
        }

        protected override object[] GetParameters() => new object[] { led };
    }
}
