using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The device capacitance selector on the digital I/O port.
    /// </summary>
    public interface IDeviceCapacitanceSelector
    {
    }

    /// <summary>
    /// The CMA control of the selector and the units assigned to it; a free input has an empty
    /// name.
    /// </summary>
    public interface ICmaConfigurator
    {
        bool Enabled { get; }
        IDescriptor HvSmu { get; }
        IDescriptor Smu { get; }
    }
}
