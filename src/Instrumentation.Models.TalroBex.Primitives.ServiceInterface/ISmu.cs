namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    // The kinds of SMU, one interface each, tested with "is" on the units of the map.
    public interface IHrSmu { }
    public interface IAsHrSmu { }
    public interface IMpSmu { }
    public interface IHpSmu { }
    public interface IHcSmu { }
    public interface IDualHcSmu { }
    public interface IHvSmu { }
}
