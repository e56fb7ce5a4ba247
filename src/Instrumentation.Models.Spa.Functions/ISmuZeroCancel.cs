namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The zero cancel as the functions layer runs it.
    /// </summary>
    public interface ISmuZeroCancel : ServiceInterface.ISmuZeroCancel
    {
    }
}
