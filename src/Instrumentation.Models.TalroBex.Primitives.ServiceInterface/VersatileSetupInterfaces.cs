namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    // The parts of a versatile measurement as the service interface names them.
    public interface IVersatileProcedureSetup { }
    public interface IVersatileMonitorSetup { }
}
