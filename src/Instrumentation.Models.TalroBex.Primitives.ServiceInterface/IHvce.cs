namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The configurator of the high-voltage current expander.
    /// </summary>
    public interface IHvce
    {
    }
}
