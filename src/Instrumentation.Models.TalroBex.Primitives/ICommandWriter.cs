namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What writes commands; the functions name it in an alias and use nothing of it.
    /// </summary>
    public interface ICommandWriter
    {
    }
}
