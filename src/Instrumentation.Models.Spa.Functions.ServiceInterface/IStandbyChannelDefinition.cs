namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// The standby assignments, one an SMU, in their order.
    /// </summary>
    public interface IStandbyChannelDefinition
    {
        int Count { get; }
        IStandbyChannelAssignment this[int index] { get; }

        void Remove(IStandbyChannelAssignment item);
        /// <summary>
        /// Moves the item by step places, wrapping round, and returns its new index.
        /// </summary>
        int Move(IStandbyChannelAssignment item, int step);
        void Verify();
    }
}
