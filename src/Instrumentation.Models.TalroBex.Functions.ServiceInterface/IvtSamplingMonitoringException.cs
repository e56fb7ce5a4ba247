using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// A sampling has no bias, so there is no SMU to sample.
    /// </summary>
    public class IvtSamplingMonitoringException : NlsException
    {
        public IvtSamplingMonitoringException() : base("A sampling needs at least one bias.")
        {
        }
    }
}
