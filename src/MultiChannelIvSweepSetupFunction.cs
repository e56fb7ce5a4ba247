using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The multi-channel I-V sweep as the host builds it: every setup new, to be filled in through
    /// the properties.
    /// </summary>
    [XmlRoot("MultiChannelIvSweepSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("C91C05B3-0F04-40D9-AA16-853DD98E2C1B")]
    public class MultiChannelIvSweepSetupFunction : MultiChannelIvSweepSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public MultiChannelIvSweepSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public MultiChannelIvSweepSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new MultiChannelIvSweepSourceSetup(), new MultiChannelBiasSetup(), new MultiChannelIvPulseSetup(), new MultiChannelIvSweepMonitorSetup(),
                new IvSweepTimingSetup(), new AdcSetup(), new WaitTimeSetup(), new MultiChannelSpguSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected MultiChannelIvSweepSetupFunction(MultiChannelIvSweepSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new MultiChannelIvSweepSetupFunction(this);
    }
}
