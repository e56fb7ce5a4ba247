using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The pulse generator outputs of a measurement; none are offered yet, so there is nothing
    /// to set up.
    /// </summary>
    public class MultiChannelSpguSetup : Setup, IMultiChannelSpguSetup
    {
        public override void SetUp()
        {
        }
    }
}
