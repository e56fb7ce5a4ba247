using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The staircase I-V sweep as the host builds it: every setup new, to be filled in through
    /// the properties.
    /// </summary>
    [XmlRoot("IvSweepSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("B2CCE436-AF02-40BB-B391-D99ABE90D9C1")]
    public class IvSweepSetupFunction : IvSweepSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public IvSweepSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public IvSweepSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new IvSweepSourceSetup(), new MultiChannelBiasSetup(), new SmuIvPulseSetup(), new IvSweepMonitorSetup(),
                new IvSweepTimingSetup(), new AdcSetup(), new WaitTimeSetup(), new MultiChannelSpguSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected IvSweepSetupFunction(IvSweepSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new IvSweepSetupFunction(this);
    }
}
