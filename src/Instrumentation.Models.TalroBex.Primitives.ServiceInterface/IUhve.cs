namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The configurator of the ultra-high-voltage expander.
    /// </summary>
    public interface IUhve
    {
    }
}
