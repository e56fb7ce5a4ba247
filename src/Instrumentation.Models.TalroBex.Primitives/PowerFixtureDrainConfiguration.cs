using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the power fixture's drain: whether it is used and the UHCU, HVSMU and
    /// SMU cabled to its inputs; an empty name is unassigned.
    /// </summary>
    public class PowerFixtureDrainConfiguration : PowerFixtureUnit
    {
        public SmuDescriptor Uhcu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor HvSmu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor HpSmu { get; set; } = new SmuDescriptor("", null);

        public void Restore(PowerFixtureDrainConfiguration configuration)
        {
            Enabled = configuration.Enabled;
            Uhcu = configuration.Uhcu;
            HvSmu = configuration.HvSmu;
            HpSmu = configuration.HpSmu;
        }

        public PowerFixtureDrainConfiguration Preserve() => (PowerFixtureDrainConfiguration)Copy();

        internal override ICommand CreateCommand(PowerFixture fixture) =>
            Enabled ? new Erpfda { Uhcu = fixture.Resolve(Uhcu), HvSmu = fixture.Resolve(HvSmu), HpSmu = fixture.Resolve(HpSmu) } : new Erpfda();
    }
}
