namespace Agilent.B1500.InterOpModels
{
    /// <summary>
    /// Base of the objects the host reaches by reference.
    /// </summary>
    public class AutoMarshalByRefObject : System.MarshalByRefObject
    {
    }
}
