namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Clears the correction frequency list of a CMU channel and its data.
    /// </summary>
    public class ClCorr : Command
    {
        public enum Modes
        {
            /// <summary>
            /// Leaves the list empty, for CorrL to fill.
            /// </summary>
            SpecificFrequencyPoint = 1,
            /// <summary>
            /// Clears the list and its data but keeps the standards and the corrections' settings.
            /// </summary>
            CorrectionInformationOnly = SpecificFrequencyPoint,
            /// <summary>
            /// Sets the instrument's default list.
            /// </summary>
            AllFrequencyPoints = 2,
            /// <summary>
            /// Brings back the data held before the last correction measurement.
            /// </summary>
            Restore = 3,
        }

        public ClCorr(Channel channel, Modes mode) : base("CLCORR")
        {
            Channel = channel;
            Mode = mode;
        }

        public Channel Channel { get; set; }
        public Modes Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Mode };
    }
}
