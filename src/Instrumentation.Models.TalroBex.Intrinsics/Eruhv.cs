using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Assigns the SMU channels that drive the voltage and measure the current of the
    /// ultra-high-voltage expander on the digital I/O port.
    /// </summary>
    public class Eruhva : Command
    {
        public Eruhva() : base("ERUHVA")
        {
        }

        public Channel VSmu { get; set; }
        public Channel ISmu { get; set; }

        protected override object[] GetParameters() => new object[] { VSmu, ISmu };
    }

    /// <summary>
    /// Runs one diagnosis of the ultra-high-voltage expander: its DC source with high voltage
    /// enabled (1) or not (0) and the interlock closed (1) or open (0), or one output monitor. A
    /// failure also goes into the error queue.
    /// </summary>
    public class EruhvdiagQ : Command
    {
        public enum Diagnosis
        {
            DcSource = 1,
            Vhv,
            Ihv,
            Vadp,
        }

        private Diagnosis item;
        private object highVoltage;
        private object interlock;

        public EruhvdiagQ(Diagnosis item) : base("ERUHVDIAG?")
        {
            this.item = item;
        }

        public EruhvdiagQ(Diagnosis item, int highVoltage, int interlock) : this(item)
        {
            this.highVoltage = highVoltage;
            this.interlock = interlock;
        }

        protected override object[] GetParameters() => new object[] { item, highVoltage, interlock };
    }

    /// <summary>
    /// The diagnosis result: 0 passed, 1 failed.
    /// </summary>
    public class EruhvdiagQR
    {
        private int result;

        private EruhvdiagQR(int result)
        {
            this.result = result;
        }

        public int Result => result;

        public static EruhvdiagQR Parse(string response) => new EruhvdiagQR(int.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }
}
