using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// An SMU forcing a constant Value through the measurement, or when Pulsed standing at Base and
    /// pulsing to Value at each measurement.
    /// </summary>
    public class SmuIvBiasSetup : SmuSourceSetup
    {
        public double Value { get; set; }
        public bool Pulsed { get; set; }
        public double Base { get; set; }

        [XmlIgnore]
        public SmuStepBiasIntrinsic Bias => CreateBias(Value, Pulsed ? Base : null);

        public override void SetUp() => Context.Cuio.Write(Bias.CreateCommand(Channel));

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the SMU cannot force the value with the
        /// compliance.
        /// </summary>
        public void Inspect() => Inspect(Value);

        protected override Func<DataRecord, IQualifiedDouble> CreateForcedColumn(Channel channel) => record => new QualifiedDouble(Value);
    }
}
