using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the power fixture's gate: whether it is used and the SMU that drives
    /// it; an empty name is unassigned.
    /// </summary>
    public class PowerFixtureGateConfiguration : PowerFixtureUnit
    {
        public SmuDescriptor Driver { get; set; } = new SmuDescriptor("", null);

        public void Restore(PowerFixtureGateConfiguration configuration)
        {
            Enabled = configuration.Enabled;
            Driver = configuration.Driver;
        }

        public PowerFixtureGateConfiguration Preserve() => (PowerFixtureGateConfiguration)Copy();

        internal override ICommand CreateCommand(PowerFixture fixture) =>
            Enabled ? new Erpfga { Driver = fixture.Resolve(Driver) } : new Erpfga();
    }
}
