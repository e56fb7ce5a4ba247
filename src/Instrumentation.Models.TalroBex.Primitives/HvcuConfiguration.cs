using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the HVCU side of the high-voltage current expander: whether the
    /// expander is used and the HVSMU cabled to it; a descriptor with an empty name is unassigned.
    /// </summary>
    public class HvcuConfiguration
    {
        public bool Enabled { get; set; }
        public SmuDescriptor HvSmu { get; set; } = new SmuDescriptor("", null);

        public void Restore(HvcuConfiguration configuration)
        {
            Enabled = configuration.Enabled;
            HvSmu = configuration.HvSmu;
        }

        public HvcuConfiguration Preserve() => (HvcuConfiguration)MemberwiseClone();
    }
}
