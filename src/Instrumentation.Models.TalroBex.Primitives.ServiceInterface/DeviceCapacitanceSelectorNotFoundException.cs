using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// No device capacitance selector answers on the digital I/O port.
    /// </summary>
    public class DeviceCapacitanceSelectorNotFoundException : SetupException
    {
        public DeviceCapacitanceSelectorNotFoundException(string message) : base(message)
        {
        }
    }
}
