namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    // The parts of the list sweep and of the multi-channel sweep as the service interface names
    // them.
    public interface IIvListSweepSourceSetup { }
    public interface IIvListSweepMonitorSetup { }
    public interface IIvListSweepTimingSetup { }
    public interface IMultiChannelIvPulseSetup { }
    public interface IMultiChannelIvSweepSourceSetup { }
    public interface IMultiChannelIvSweepMonitorSetup { }
}
