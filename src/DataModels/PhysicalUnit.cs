/*
 * A closed set of units, each a shared instance whose text is its symbol; for example, Impedance
 * prints "Ohm".
 */
namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// The unit of a quantity; its text is the unit's symbol.
    /// </summary>
    public class PhysicalUnit
    {
        public static readonly PhysicalUnit Voltage = new PhysicalUnit("V");
        public static readonly PhysicalUnit Current = new PhysicalUnit("A");
        public static readonly PhysicalUnit Capacitance = new PhysicalUnit("F");
        public static readonly PhysicalUnit Admittance = new PhysicalUnit("S");
        public static readonly PhysicalUnit Inductance = new PhysicalUnit("H");
        public static readonly PhysicalUnit Impedance = new PhysicalUnit("Ohm");

        private string symbol;

        /// <summary>
        /// The constructor is private, so only these six instances exist, and a unit can be
        /// identified by reference.
        /// </summary>
        private PhysicalUnit(string symbol)
        {
            this.symbol = symbol;
        }

        public override string ToString() => symbol;
    }
}
