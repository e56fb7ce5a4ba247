namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A qualified value shown as its alias, such as "----" for a value never measured.
    /// </summary>
    public class QualifiedDoubleWithAlias : QualifiedDouble
    {
        private string alias;

        public QualifiedDoubleWithAlias(double value, int significantDigits, double resolution, ValidityQualifier validity, string alias)
            : base(value, significantDigits, resolution, validity)
        {
            this.alias = alias;
        }

        public string Alias => alias;

        public override string ToString() => alias;
    }
}
