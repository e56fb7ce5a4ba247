namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The configurator of the power fixture.
    /// </summary>
    public interface IPowerFixture
    {
    }
}
