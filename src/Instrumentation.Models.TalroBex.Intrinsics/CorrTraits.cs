namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// What the CMU correction commands share.
    /// </summary>
    public static class CorrTraits
    {
        /// <summary>
        /// The impedance models a standard is given in, by their instrument codes.
        /// </summary>
        public enum Models
        {
            /// <summary>
            /// No model: the data stand as they are, as a series resistance and reactance.
            /// </summary>
            DataOnlySeriesRS = 0,
            ResistanceAndReactance = 1,
            ConductanceAndSusceptance = 2,
            CapacitanceAndConductanceInParallel = 100,
            InductanceAndResistanceInSeries = 400,
        }

        /// <summary>
        /// The instrument codes of open, short and load correction.
        /// </summary>
        public enum Types
        {
            Open = 1,
            Short = 2,
            Load = 3,
        }
    }
}
