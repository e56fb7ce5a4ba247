namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// The kind of quantity a value is.
    /// </summary>
    public enum PhysicalUnit
    {
        Capacitance,
        Admittance,
        Inductance,
        Impedance,
    }
}
