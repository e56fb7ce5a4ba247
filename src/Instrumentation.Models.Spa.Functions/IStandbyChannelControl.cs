using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The standby channels as the measurement functions see them.
    /// </summary>
    public interface IStandbyChannelControl : ServiceInterface.IStandbyChannelControl
    {
        /// <summary>
        /// True when the setup error needs standby switched off before going on.
        /// </summary>
        bool MandatoryStandbyOffRequired(GenericSetupException e);
    }
}
