using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the ultra-high-voltage expander: whether it is used and the SMUs that
    /// drive its voltage and measure its current; a descriptor with an empty name is unassigned.
    /// </summary>
    public class UhvuConfiguration
    {
        public bool Enabled { get; set; }
        public SmuDescriptor VSmu { get; set; } = new SmuDescriptor("", null);
        public SmuDescriptor ISmu { get; set; } = new SmuDescriptor("", null);

        public void Restore(UhvuConfiguration configuration)
        {
            Enabled = configuration.Enabled;
            VSmu = configuration.VSmu;
            ISmu = configuration.ISmu;
        }

        public UhvuConfiguration Preserve() => (UhvuConfiguration)MemberwiseClone();
    }
}
