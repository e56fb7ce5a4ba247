namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    // The parts of a measurement setup as the service interface names them.
    public interface IMultiChannelPortSetup { }
    public interface ISelectorSemiconductorRelaySetup { }
    public interface IMultiChannelBiasSetup { }
    public interface IAdcSetup { }
    public interface IWaitTimeSetup { }
    public interface IMultiChannelSpguSetup { }
    public interface IIvSweepSourceSetup { }
    public interface ISmuIvPulseSetup { }
    public interface IIvSweepMonitorSetup { }
    public interface IIvSweepTimingSetup { }
}
