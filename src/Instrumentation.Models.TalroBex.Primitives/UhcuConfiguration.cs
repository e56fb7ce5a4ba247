using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the UHCU behind the power fixture: whether it is used and the SMUs
    /// that monitor its voltage and current; null or an empty name is unassigned.
    /// </summary>
    public class UhcuConfiguration : PowerFixtureUnit
    {
        public SmuDescriptor VSmu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor ISmu { get; set; } = new SmuDescriptor("", null);

        public void Restore(UhcuConfiguration configuration)
        {
            Enabled = configuration.Enabled;
            VSmu = configuration.VSmu;
            ISmu = configuration.ISmu;
        }

        public UhcuConfiguration Preserve() => (UhcuConfiguration)Copy();

        internal override ICommand CreateCommand(PowerFixture fixture) =>
            Enabled ? new Erpfuhca { Uhcu = fixture.UhcuChannel(), VSmu = fixture.Resolve(VSmu), ISmu = fixture.Resolve(ISmu) } : new Erpfuhca();
    }
}
