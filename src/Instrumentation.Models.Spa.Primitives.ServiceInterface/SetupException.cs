using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    /// <summary>
    /// The instrument refused a setup; the message is the instrument's error text.
    /// </summary>
    public class SetupException : NlsException
    {
        public SetupException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An instrument error that no more specific exception stands for.
    /// </summary>
    public class GenericSetupException : SetupException
    {
        private int code;

        public GenericSetupException(int code, string message) : base(message)
        {
            this.code = code;
        }

        public int Code => code;
    }

    /// <summary>
    /// The instrument cannot be reached.
    /// </summary>
    public class OfflineOperationException : NlsException
    {
        public OfflineOperationException() : base("The instrument is offline.")
        {
        }
    }

    /// <summary>
    /// A unit refused its setup.
    /// </summary>
    public class FailedUnitSetupException : SetupException
    {
        public FailedUnitSetupException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The dual SMU pairing cannot change while a selector input is assigned to its channels.
    /// </summary>
    public class DualSmuConfigurationChangeForAgN1258ASelectorInputException : SetupException
    {
        public DualSmuConfigurationChangeForAgN1258ASelectorInputException(string message) : base(message)
        {
        }
    }
}
