/*
 * A value with its significant digits, resolution and validity. Only the value can change after
 * construction. The one-argument constructor sets zero digits, zero resolution and a valid
 * qualifier.
 */
namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A value with its significant digits, resolution and validity.
    /// </summary>
    public interface IQualifiedDouble
    {
        double Value { get; set; }
        int SignificantDigits { get; }
        double Resolution { get; }
        ValidityQualifier Validity { get; }
    }

    public class QualifiedDouble : IQualifiedDouble
    {
        private double value;
        private int significantDigits;
        private double resolution;
        private ValidityQualifier validity;

        public QualifiedDouble(double value) : this(value, 0, 0.0, new ValidValidityQualifier())
        {
        }

        public QualifiedDouble(double value, int significantDigits, double resolution, ValidityQualifier validity)
        {
            this.value = value;
            this.significantDigits = significantDigits;
            this.resolution = resolution;
            this.validity = validity;
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public int SignificantDigits => significantDigits;
        public double Resolution => resolution;
        public ValidityQualifier Validity => validity;

        /// <summary>
        /// The invariant culture keeps a period as the decimal point whatever the thread's culture,
        /// so 1.5 always prints "1.5". Digits, resolution and validity do not affect the text.
        /// </summary>
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
