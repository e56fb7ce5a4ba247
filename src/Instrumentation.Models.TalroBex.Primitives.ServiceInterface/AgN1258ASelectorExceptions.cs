using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The communication with the N1258A selector failed.
    /// </summary>
    public class AgN1258ACommunicationException : ExternalResourceCommunicationException
    {
        public AgN1258ACommunicationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The mainframe was reset, so every accessory lost its setup.
    /// </summary>
    public class MainFrameResetException : ExternalResourceCommunicationException
    {
        public MainFrameResetException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No N1258A selector answers on the digital I/O port.
    /// </summary>
    public class AgN1258ASelectorNotFoundException : SetupException
    {
        public AgN1258ASelectorNotFoundException() : base("No N1258A selector is connected.")
        {
        }
    }
}
