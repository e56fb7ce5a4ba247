using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// Standby cannot start while a calibration runs.
    /// </summary>
    public class CalibratingException : NlsException
    {
        public CalibratingException() : base("A calibration is running.")
        {
        }
    }

    /// <summary>
    /// Two standby assignments name the same unit.
    /// </summary>
    public class DuplicateStandbyChannelAssignmentException : NlsException
    {
        public DuplicateStandbyChannelAssignmentException(string unitName) : base(unitName + " is assigned more than once.")
        {
        }
    }
}
