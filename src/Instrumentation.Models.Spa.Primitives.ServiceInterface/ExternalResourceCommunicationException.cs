using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    /// <summary>
    /// The communication with an accessory failed; the host reports it to the accessory's control.
    /// </summary>
    public class ExternalResourceCommunicationException : NlsException
    {
        public ExternalResourceCommunicationException(string message) : base(message)
        {
        }
    }
}
