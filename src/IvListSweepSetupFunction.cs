using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The list sweep as the host builds it: every setup new, to be filled in through the
    /// properties.
    /// </summary>
    [XmlRoot("IvListSweepSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("55C8CB2B-40B9-4127-854A-D74DB2D87E2E")]
    public class IvListSweepSetupFunction : IvListSweepSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public IvListSweepSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public IvListSweepSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new IvListSweepSourceSetup(), new MultiChannelBiasSetup(), new MultiChannelIvPulseSetup(), new IvListSweepMonitorSetup(),
                new IvListSweepTimingSetup(), new AdcSetup(), new WaitTimeSetup(), new MultiChannelSpguSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected IvListSweepSetupFunction(IvListSweepSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new IvListSweepSetupFunction(this);
    }
}
