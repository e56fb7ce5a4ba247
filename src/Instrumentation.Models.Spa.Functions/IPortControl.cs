namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// Returns every port to idle.
    /// </summary>
    public interface IPortControl
    {
        void Idle();
        void Idle(bool clearError);
        void ThrowOnErrorNoClear();
    }
}
