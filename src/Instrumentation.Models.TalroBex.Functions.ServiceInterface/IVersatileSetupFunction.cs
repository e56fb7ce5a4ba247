using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// A measurement run as a procedure of instrument commands, and the setups it is made of.
    /// </summary>
    public interface IVersatileSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        IVersatileProcedureSetup Procedure { get; }
        IVersatileMonitorSetup Monitor { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
    }
}
