using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The semiconductor relays of a selector in the measurement's paths; no selector relay is
    /// configured for a measurement yet, so there is nothing to switch.
    /// </summary>
    public class SelectorSemiconductorRelaySetup : Setup, ISelectorSemiconductorRelaySetup
    {
        public override void SetUp()
        {
        }
    }
}
