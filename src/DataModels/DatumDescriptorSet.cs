namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// The data columns a measurement offers or has selected.
    /// </summary>
    public class DatumDescriptorSet
    {
    }
}
