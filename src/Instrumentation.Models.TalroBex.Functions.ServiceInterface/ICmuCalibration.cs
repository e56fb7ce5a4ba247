using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// The calibration of every installed CMU, one item a CMU.
    /// </summary>
    public interface ICmuCalibration
    {
        int Count { get; }
        ICmuCalibrationItem this[int index] { get; }
        /// <summary>
        /// Throws when the instrument is offline.
        /// </summary>
        void ThrowRuntimeException();
    }

    /// <summary>
    /// The open, short and load correction and the phase compensation of one CMU.
    /// </summary>
    public interface ICmuCalibrationItem
    {
        ICmuCorrection OpenCorrection { get; }
        ICmuCorrection ShortCorrection { get; }
        ICmuCorrection LoadCorrection { get; }
        ICmuPhaseCompensation PhaseCompensation { get; }
        ICmuCorrectionOption GetCorrectionOption();
        /// <summary>
        /// Clears the measured data and sends the frequency list and the standards again.
        /// </summary>
        void SetCorrectionOption(ICmuCorrectionOption option);
        void ThrowRuntimeException();
    }

    /// <summary>
    /// A calibration run on its own thread, and the switch for its result.
    /// </summary>
    public interface ICmuCalibrationConsole
    {
        /// <summary>
        /// True when there is measured data to apply.
        /// </summary>
        bool Applicable { get; }
        bool Applied { get; }
        bool InProgress { get; }
        /// <summary>
        /// Signalled when a run starts or ends and when Applied changes.
        /// </summary>
        AutoResetEvent StateChanged { get; }
        void Start();
        void Abort();
        void Apply(bool cond);
        /// <summary>
        /// Throws, once, what made the last run fail.
        /// </summary>
        void ThrowRuntimeException();
    }

    /// <summary>
    /// Open, short or load correction with its standard.
    /// </summary>
    public interface ICmuCorrection : ICmuCalibrationConsole
    {
        ITwoElementsModel Standard { get; set; }
        ITwoElementsModel[] Standards { get; }
        /// <summary>
        /// Sends the standard, which makes the measured data stale.
        /// </summary>
        void ApplyStandard();
    }

    public interface ICmuPhaseCompensation : ICmuCalibrationConsole
    {
        /// <summary>
        /// Drops the tables and cancels the compensation.
        /// </summary>
        void Discard();
        /// <summary>
        /// Brings the instrument in line with the tables and Applied.
        /// </summary>
        void Restore();
    }
}
