namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// Names one data column of a measurement; two are equal when their names are equal.
    /// </summary>
    public class DatumDescriptor : Descriptor
    {
        public DatumDescriptor(string name) : base(name)
        {
        }
    }
}
