using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the gate-charge adapter: its kind and the SMUs cabled to its inputs;
    /// an empty name is unassigned.
    /// </summary>
    public class GateChargeAdapterConfiguration
    {
        public GateChargeAdapter Adapter { get; set; }
        public SmuDescriptor GateSmu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor HvSmu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor UhcuHcSmu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor CurrentLoadControl { get; set; } = new SmuDescriptor("", null);

        public GateChargeAdapterConfiguration Clone() => (GateChargeAdapterConfiguration)MemberwiseClone();
    }

    /// <summary>
    /// The kinds of gate-charge adapter.
    /// </summary>
    public enum GateChargeAdapter
    {
        B1506A_N1282A,
    }
}
