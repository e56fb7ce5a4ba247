using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored path of the high-voltage current expander's output; open unless set.
    /// </summary>
    public class HvceRouteConfiguration
    {
        public Erhvcr.Paths Path { get; set; }

        public void Restore(HvceRouteConfiguration configuration)
        {
            Path = configuration.Path;
        }

        public HvceRouteConfiguration Preserve() => (HvceRouteConfiguration)MemberwiseClone();
    }
}
