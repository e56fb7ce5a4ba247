using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Assigns the SMU channels to the inputs of the gate-charge adapter: the gate SMU, the HVSMU,
    /// the UHCU or HCSMU and the SMU that controls the current load.
    /// </summary>
    public class Ergca : Command
    {
        public Ergca() : base("ERGCA")
        {
        }

        public Channel GateSmu { get; set; }
        public Channel HvSmu { get; set; }
        public Channel UhcuHcSmu { get; set; }
        public Channel CurrentLoadControl { get; set; }

        protected override object[] GetParameters() => new object[] { GateSmu, HvSmu, UhcuHcSmu, CurrentLoadControl };
    }

    /// <summary>
    /// Sets the path of the gate-charge adapter: the device under test, or one of its resistance
    /// or capacitance references for calibration.
    /// </summary>
    public class Ergcp : Command
    {
        public enum Paths
        {
            Default,
            Resistance,
            Capacitance,
        }

        public Ergcp() : base("ERGCP")
        {
        }

        public Paths Path { get; set; }

        protected override object[] GetParameters() => new object[] { Path };
    }

    /// <summary>
    /// Measures one reference of the gate-charge adapter on the calibration path set.
    /// </summary>
    public class ErgcmQ : Command
    {
        public ErgcmQ() : base("ERGCM?")
        {
        }

        public int Point { get; set; }

        protected override object[] GetParameters() => new object[] { Point };
    }

    /// <summary>
    /// The measured reference, in ohms or farads.
    /// </summary>
    public class ErgcmQR
    {
        private double value;

        private ErgcmQR(double value) { this.value = value; }

        public double Value => value;

        public static ErgcmQR Parse(string response) => new ErgcmQR(double.Parse(response.Trim(), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Sets the correction the gate-charge adapter applies for one reference: its measured value.
    /// </summary>
    public class Ergcc : Command
    {
        public Ergcc() : base("ERGCC")
        {
        }

        public Ergcp.Paths Reference { get; set; }
        public int Point { get; set; }
        public double Value { get; set; }

        protected override object[] GetParameters() => new object[] { Reference, Point, Value };
    }
}
