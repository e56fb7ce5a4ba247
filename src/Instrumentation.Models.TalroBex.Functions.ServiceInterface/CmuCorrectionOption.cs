using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    public interface ICmuCorrectionOption
    {
        CmuCorrectionOption.FrequencyList FrequencySet { get; }
        CmuCorrectionOption.AveragingOpts AveragingOpt { get; }
        CmuCorrectionOption.Averaging PlcAveraging { get; }
        CmuCorrectionOption.Averaging AutoAveraging { get; }
    }

    /// <summary>
    /// The frequency points of the correction, null for the instrument's default list, and the
    /// averaging it measures with.
    /// </summary>
    public class CmuCorrectionOption : ICmuCorrectionOption
    {
        public enum AveragingOpts
        {
            Auto,
            Plc,
        }

        public class FrequencyList
        {
            public FrequencyList()
            {
            }

            public FrequencyList(params double[] values)
            {
                Values = values;
            }

            /// <summary>
            /// In Hz.
            /// </summary>
            public double[] Values { get; set; } = new double[0];

            public IQualifiedDouble[] ToArray() => System.Array.ConvertAll(Values, value => (IQualifiedDouble)new QualifiedDouble(value));
        }

        public class Averaging
        {
            public int Coeff { get; set; }
        }

        public FrequencyList FrequencySet { get; set; }
        public AveragingOpts AveragingOpt { get; set; } = AveragingOpts.Auto;
        /// <summary>
        /// The number of power line cycles.
        /// </summary>
        public Averaging PlcAveraging { get; set; } = new Averaging { Coeff = 1 };
        /// <summary>
        /// The coefficient of the automatic averaging.
        /// </summary>
        public Averaging AutoAveraging { get; set; } = new Averaging { Coeff = 2 };
    }
}
