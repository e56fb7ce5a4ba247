using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// An accessory control as the host watches it.
    /// </summary>
    public interface IExternalResourceControl
    {
        /// <summary>
        /// Set when the communication with the accessory is lost.
        /// </summary>
        AutoResetEvent CommunicationErrorOccurred { get; }
    }
}
