/*
 * Four exception types, one for each CMU calibration step (open, short and load correction and
 * phase compensation), derive from an abstract base that holds nothing but a message. Each of them
 * is built either with a fixed text of its own or from another NlsException. When built from
 * another exception, only that exception's Message is passed on.
 */
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// A CMU calibration run failed; the message is the instrument's error text when it gave one.
    /// </summary>
    public abstract class CmuCalibrationFailedException : NlsException
    {
        protected CmuCalibrationFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Reads inner.Message before the base constructor runs, so a null inner throws
        /// NullReferenceException.
        /// </summary>
        protected CmuCalibrationFailedException(NlsException inner) : base(inner.Message)
        {
        }
    }

    public class CmuOpenCorrectionFailedException : CmuCalibrationFailedException
    {
        /// <summary>
        /// The fixed text is used when there is no instrument error to pass on.
        /// </summary>
        public CmuOpenCorrectionFailedException() : base("The open correction failed.")
        {
        }

        /// <summary>
        /// The message becomes inner's Message.
        /// </summary>
        public CmuOpenCorrectionFailedException(NlsException inner) : base(inner)
        {
        }
    }

    public class CmuShortCorrectionFailedException : CmuCalibrationFailedException
    {
        public CmuShortCorrectionFailedException() : base("The short correction failed.")
        {
        }

        public CmuShortCorrectionFailedException(NlsException inner) : base(inner)
        {
        }
    }

    public class CmuLoadCorrectionFailedException : CmuCalibrationFailedException
    {
        public CmuLoadCorrectionFailedException() : base("The load correction failed.")
        {
        }

        public CmuLoadCorrectionFailedException(NlsException inner) : base(inner)
        {
        }
    }

    public class CmuPhaseCompensationFailedException : CmuCalibrationFailedException
    {
        public CmuPhaseCompensationFailedException() : base("The phase compensation failed.")
        {
        }

        public CmuPhaseCompensationFailedException(NlsException inner) : base(inner)
        {
        }
    }
}
