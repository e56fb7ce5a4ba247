using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The communication with the high-voltage current expander failed.
    /// </summary>
    public class HvceCommunicationException : ExternalResourceCommunicationException
    {
        public HvceCommunicationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No high-voltage current expander answers on the digital I/O port.
    /// </summary>
    public class HvceNotFoundException : SetupException
    {
        public HvceNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The HVCU behind the high-voltage current expander failed its self-test.
    /// </summary>
    public class HvceHvcuSelfTestFailedException : SetupException
    {
        public HvceHvcuSelfTestFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The EEPROM of the high-voltage current expander failed its CRC check.
    /// </summary>
    public class DraveRioEepromCrcException : SetupException
    {
        public DraveRioEepromCrcException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The communication with the ultra-high-voltage expander failed.
    /// </summary>
    public class UhveCommunicationException : ExternalResourceCommunicationException
    {
        public UhveCommunicationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No ultra-high-voltage expander answers on the digital I/O port.
    /// </summary>
    public class UhveNotFoundException : SetupException
    {
        public UhveNotFoundException(string message) : base(message)
        {
        }
    }
}
