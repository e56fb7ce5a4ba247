/*
 * Holds the two bounds as given. Because IQualifiedDouble.Value is settable, changing a bound
 * object also changes this range.
 */
namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// The values from Min to Max.
    /// </summary>
    public class QualifiedDoubleRange
    {
        private IQualifiedDouble min;
        private IQualifiedDouble max;

        public QualifiedDoubleRange(IQualifiedDouble min, IQualifiedDouble max)
        {
            this.min = min;
            this.max = max;
        }

        public IQualifiedDouble Min => min;
        public IQualifiedDouble Max => max;
    }
}
