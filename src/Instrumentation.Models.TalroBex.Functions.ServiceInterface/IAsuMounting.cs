namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// One item a slot, telling whether an atto sense unit is mounted there.
    /// </summary>
    public interface IAsuMounting
    {
        IAsuMountingItem this[int index] { get; }
    }

    /// <summary>
    /// The atto sense unit of one slot.
    /// </summary>
    public interface IAsuMountingItem
    {
    }
}
