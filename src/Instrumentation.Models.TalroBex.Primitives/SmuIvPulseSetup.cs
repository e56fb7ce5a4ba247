using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The pulse of a pulsed SMU sweep; no pulsed output is offered, so it is never enabled and
    /// sets nothing up.
    /// </summary>
    public class SmuIvPulseSetup : Setup, ISmuIvPulseSetup
    {
        public class PulseSetting
        {
            public bool Enabled => false;
        }

        public PulseSetting Pulse { get; } = new PulseSetting();

        public override void SetUp()
        {
        }
    }
}
