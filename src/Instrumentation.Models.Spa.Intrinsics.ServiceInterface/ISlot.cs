namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface
{
    /// <summary>
    /// A place in the mainframe: a module slot, the mainframe itself, or all of them.
    /// </summary>
    public interface ISlot
    {
    }
}
