namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A complex number; the default is zero.
    /// </summary>
    public struct Complex
    {
        private double real;
        private double imaginary;

        public Complex(double real, double imaginary)
        {
            this.real = real;
            this.imaginary = imaginary;
        }

        public double Real => real;
        public double Imaginary => imaginary;
    }
}
