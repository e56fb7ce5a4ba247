namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What writes commands; the first commit names it in an alias and uses nothing of it.
    /// </summary>
    public interface ICommandWriter
    {
    }
}
