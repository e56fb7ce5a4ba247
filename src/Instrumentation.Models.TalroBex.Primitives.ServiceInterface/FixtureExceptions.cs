using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The communication with the power fixture failed.
    /// </summary>
    public class PowerFixtureCommunicationException : ExternalResourceCommunicationException
    {
        public PowerFixtureCommunicationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No power fixture answers on the digital I/O port.
    /// </summary>
    public class PowerFixtureNotFoundException : SetupException
    {
        public PowerFixtureNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The UHCU behind the power fixture failed its self-test.
    /// </summary>
    public class PowerFixtureUhcuSelfTestFailedException : SetupException
    {
        public PowerFixtureUhcuSelfTestFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The EEPROM of the power fixture failed its CRC check.
    /// </summary>
    public class AgN1265AEepromCrcException : SetupException
    {
        public AgN1265AEepromCrcException(string message) : base(message)
        {
        }
    }
}
