namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The N1258A selectors a control drives.
    /// </summary>
    public interface IAgN1258ASelectorSet
    {
    }
}
