using System.Xml.Serialization;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// One frequency a CMU measures at, FrequencyValue in Hz.
    /// </summary>
    public class CmuFrequencySetup
    {
        public double FrequencyValue { get; set; }

        [XmlIgnore]
        public IQualifiedDouble Frequency => new QualifiedDouble(FrequencyValue);
    }
}
