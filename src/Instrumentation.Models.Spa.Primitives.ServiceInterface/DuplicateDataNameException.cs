namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    /// <summary>
    /// Two data columns of a measurement have the same name.
    /// </summary>
    public class DuplicateDataNameException : SetupException
    {
        public DuplicateDataNameException(string name) : base("The data name " + name + " is given twice.")
        {
        }
    }
}
