using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The communication with the device capacitance selector failed.
    /// </summary>
    public class DeviceCapacitanceSelectorCommunicationException : ExternalResourceCommunicationException
    {
        public DeviceCapacitanceSelectorCommunicationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No device capacitance selector takes the digital I/O port.
    /// </summary>
    public class DeviceCapacitanceSelectorNotFoundException : SetupException
    {
        public DeviceCapacitanceSelectorNotFoundException() : base("No device capacitance selector is connected.")
        {
        }
    }
}
