using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Assigns the UHCU and the SMU channels that monitor its voltage and current to the power
    /// fixture on the digital I/O port, 0 for an input left free; without channels it releases
    /// them.
    /// </summary>
    public class Erpfuhca : Command
    {
        public Erpfuhca() : base("ERPFUHCA")
        {
        }

        public Channel Uhcu { get; set; }
        public Channel VSmu { get; set; }
        public Channel ISmu { get; set; }

        protected override object[] GetParameters() => new object[] { Uhcu, VSmu, ISmu };
    }

    /// <summary>
    /// Assigns the HCSMU channel to the power fixture's high-current input; without a channel it
    /// releases it.
    /// </summary>
    public class Erpfhca : Command
    {
        public Erpfhca() : base("ERPFHCA")
        {
        }

        public Channel HcSmu { get; set; }

        protected override object[] GetParameters() => new object[] { HcSmu };
    }

    /// <summary>
    /// Assigns the UHCU, HVSMU and SMU channels to the power fixture's drain inputs, 0 for an
    /// input left free; without channels it releases them.
    /// </summary>
    public class Erpfda : Command
    {
        public Erpfda() : base("ERPFDA")
        {
        }

        public Channel Uhcu { get; set; }
        public Channel HvSmu { get; set; }
        public Channel HpSmu { get; set; }

        protected override object[] GetParameters() => new object[] { Uhcu, HvSmu, HpSmu };
    }

    /// <summary>
    /// Assigns the SMU channel that drives the power fixture's gate; without a channel it releases
    /// it.
    /// </summary>
    public class Erpfga : Command
    {
        public Erpfga() : base("ERPFGA")
        {
        }

        public Channel Driver { get; set; }

        protected override object[] GetParameters() => new object[] { Driver };
    }

    /// <summary>
    /// Runs the self-test of the UHCU behind the power fixture; a failure also goes into the error
    /// queue.
    /// </summary>
    public class ErpfuhctstQ : Command
    {
        public ErpfuhctstQ() : base("ERPFUHCTST?")
        {
        }
    }

    /// <summary>
    /// The self-test result: 0 passed, 1 failed.
    /// </summary>
    public class ErpfuhctstQR
    {
        private int result;

        private ErpfuhctstQR(int result) { this.result = result; }

        public int Result => result;

        public static ErpfuhctstQR Parse(string response) => new ErpfuhctstQR(int.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Runs the self-calibration of the UHCU behind the power fixture; a failure also goes into
    /// the error queue.
    /// </summary>
    public class ErpfuhccalQ : Command
    {
        public ErpfuhccalQ() : base("ERPFUHCCAL?")
        {
        }
    }

    /// <summary>
    /// The self-calibration result: 0 passed, 1 failed.
    /// </summary>
    public class ErpfuhccalQR
    {
        private int result;

        private ErpfuhccalQR(int result) { this.result = result; }

        public int Result => result;

        public static ErpfuhccalQR Parse(string response) => new ErpfuhccalQR(int.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Runs one diagnosis of the power fixture's paths; a failure also goes into the error queue.
    /// </summary>
    public class ErpfdiagQ : Command
    {
        public enum Diagnosis
        {
            KelvinOpen = 1,
            NonKelvinShort,
            KelvinShort,
            GateShort,
            GateDrainSourceShort,
            AuxForceShort,
            AuxSenseShort,
        }

        private Diagnosis item;

        public ErpfdiagQ(Diagnosis item) : base("ERPFDIAG?")
        {
            this.item = item;
        }

        protected override object[] GetParameters() => new object[] { item };
    }

    /// <summary>
    /// The diagnosis result: 0 passed, 1 failed.
    /// </summary>
    public class ErpfdiagQR
    {
        private int result;

        private ErpfdiagQR(int result) { this.result = result; }

        public int Result => result;

        public static ErpfdiagQR Parse(string response) => new ErpfdiagQR(int.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Reads one thermometer channel of the power fixture.
    /// </summary>
    public class ErpftempQ : Command
    {
        public enum Channels
        {
            T1 = 1,
            T2,
        }

        private Channels channel;

        public ErpftempQ(Channels channel) : base("ERPFTEMP?")
        {
            this.channel = channel;
        }

        protected override object[] GetParameters() => new object[] { channel };
    }

    /// <summary>
    /// The temperature, in degrees Celsius.
    /// </summary>
    public class ErpftempQR
    {
        private double temperature;

        private ErpftempQR(double temperature) { this.temperature = temperature; }

        public double Temperature => temperature;

        public static ErpftempQR Parse(string response) => new ErpftempQR(double.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }
}
