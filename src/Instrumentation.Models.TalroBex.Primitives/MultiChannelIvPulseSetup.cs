using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The timing of the SMU pulses of a measurement, in s: the hold before the first pulse, the
    /// width, and the period, NaN for the shortest the instrument can take. XML stores the period
    /// as PeriodValue.
    /// </summary>
    public class MultiChannelIvPulseSetup : Setup, IMultiChannelIvPulseSetup
    {
        public const double MinWidth = 5e-4;
        public const double MaxWidth = 2;

        public double Hold { get; set; }
        public double Width { get; set; } = 0.05;
        public double PeriodValue { get; set; } = double.NaN;

        [XmlIgnore]
        public IQualifiedDouble Period
        {
            get { return new QualifiedDouble(PeriodValue); }
            set { PeriodValue = value.Value; }
        }

        public override void SetUp() => Context.Cuio.Write(new Pt { Hold = Hold, Width = Width, Period = double.IsNaN(PeriodValue) ? null : PeriodValue });
    }
}
