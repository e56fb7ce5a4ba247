namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A valid value with every digit it has.
    /// </summary>
    public class FullScaleQualifiedDouble : QualifiedDouble
    {
        public FullScaleQualifiedDouble(double value) : base(value)
        {
        }
    }
}
