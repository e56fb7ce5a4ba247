using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// Sets up the N1258A selectors on the digital I/O port.
    /// </summary>
    public interface IAgN1258ASelectorSetControl
    {
        IAgN1258ASelectorSet Selectors { get; }
    }
}
