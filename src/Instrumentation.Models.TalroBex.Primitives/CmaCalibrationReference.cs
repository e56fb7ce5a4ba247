using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The standards of a CMA path calibration, by the CMU's correction codes. The selector's
    /// built-in fixed open and short are the open and short standards of the path.
    /// </summary>
    public enum CmaCalibrationReferenceType
    {
        Open = 1,
        Short = 2,
        Load = 3,
        FixedOpen = Open,
        FixedShort = Short,
    }

    /// <summary>
    /// The value of one standard: the real part is its resistive part (G or Rs), the imaginary
    /// part its reactive part (Cp or Ls).
    /// </summary>
    public class CmaCalibrationReference
    {
        private CmaCalibrationReferenceType type;
        private Complex data;

        public CmaCalibrationReference(CmaCalibrationReferenceType type, Complex data)
        {
            this.type = type;
            this.data = data;
        }

        public CmaCalibrationReferenceType Type => type;
        public Complex Data => data;

        /// <summary>
        /// The model a standard's value is given in: Cp-G for the open, Ls-Rs for the others.
        /// </summary>
        public static CorrTraits.Models ConvertToMode(CmaCalibrationReferenceType type)
        {
            return type == CmaCalibrationReferenceType.Open ? CorrTraits.Models.CapacitanceAndConductanceInParallel : CorrTraits.Models.InductanceAndResistanceInSeries;
        }
    }

    /// <summary>
    /// The values of the open, short and load standards.
    /// </summary>
    public class CmaCalibrationReferenceEntry
    {
        private Complex open;
        private Complex @short;
        private Complex load;

        public CmaCalibrationReferenceEntry(Complex open, Complex @short, Complex load)
        {
            this.open = open;
            this.@short = @short;
            this.load = load;
        }

        public Complex Open => open;
        public Complex Short => @short;
        public Complex Load => load;

        public IEnumerable<CmaCalibrationReference> Items => new[]
        {
            new CmaCalibrationReference(CmaCalibrationReferenceType.Open, open),
            new CmaCalibrationReference(CmaCalibrationReferenceType.Short, @short),
            new CmaCalibrationReference(CmaCalibrationReferenceType.Load, load),
        };
    }
}
