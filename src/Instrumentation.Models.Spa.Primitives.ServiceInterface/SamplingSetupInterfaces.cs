namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    // The parts of a sampling and of a pulse generator run as the service interface names them.
    public interface ISmuSamplingSetup { }
    public interface IIvtSamplingMonitorSetup { }
    public interface ISpguControlMonitorSetup { }
}
