using System;
using System.Xml.Serialization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the power fixture's thermometer: the channels read, how often the
    /// host logs them and the number format of the log.
    /// </summary>
    public class PowerFixtureThermometerConfiguration
    {
        public bool T1Enabled { get; set; }
        public bool T2Enabled { get; set; }
        [XmlIgnore]
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);
        public string Format { get; set; } = "F1";

        /// <summary>
        /// The interval in seconds, the form it is stored in.
        /// </summary>
        [XmlElement("Interval")]
        public double IntervalSeconds
        {
            get { return Interval.TotalSeconds; }
            set { Interval = TimeSpan.FromSeconds(value); }
        }

        /// <summary>
        /// Any channel is read.
        /// </summary>
        public bool Enabled => T1Enabled || T2Enabled;

        public void Restore(PowerFixtureThermometerConfiguration configuration)
        {
            T1Enabled = configuration.T1Enabled;
            T2Enabled = configuration.T2Enabled;
            Interval = configuration.Interval;
            Format = configuration.Format;
        }

        public PowerFixtureThermometerConfiguration Preserve() => (PowerFixtureThermometerConfiguration)MemberwiseClone();
    }
}
