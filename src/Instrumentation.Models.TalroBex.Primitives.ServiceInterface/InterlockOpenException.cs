using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// The interlock opened while a measurement ran.
    /// </summary>
    public class InterlockOpenException : NlsException
    {
        /// <param name="threshold">The voltage above which the open interlock stops the outputs, in V.</param>
        public InterlockOpenException(double threshold) : base("The interlock opened; outputs above " + threshold + " V are stopped.")
        {
        }
    }
}
