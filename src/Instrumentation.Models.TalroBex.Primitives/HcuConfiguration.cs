using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the power fixture's high-current input: whether it is used and the
    /// HCSMU cabled to it; an empty name is unassigned.
    /// </summary>
    public class HcuConfiguration : PowerFixtureUnit
    {
        public SmuDescriptor HcSmu { get; set; } = new SmuDescriptor("", null);

        public void Restore(HcuConfiguration configuration)
        {
            Enabled = configuration.Enabled;
            HcSmu = configuration.HcSmu;
        }

        public HcuConfiguration Preserve() => (HcuConfiguration)Copy();

        internal override ICommand CreateCommand(PowerFixture fixture) =>
            Enabled ? new Erpfhca { HcSmu = fixture.Resolve(HcSmu) } : new Erpfhca();
    }
}
