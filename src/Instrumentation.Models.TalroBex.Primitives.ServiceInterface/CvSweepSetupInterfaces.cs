namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    // The parts of a C-V sweep setup as the service interface names them.
    public interface ICvSweepSourceSetup { }
    public interface ICmuImpedanceModeSetup { }
    public interface ICvSweepMonitorSetup { }
    public interface ICvSweepTimingSetup { }
    public interface ICmuAdcSetup { }
}
