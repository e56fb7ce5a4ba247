using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The I/V-t sampling as the host builds it: every setup new, to be filled in through the
    /// properties.
    /// </summary>
    [XmlRoot("IvtSamplingSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("6E0B2C57-94A1-4F3D-8C2E-5B7D31A09F42")]
    public class IvtSamplingSetupFunction : IvtSamplingSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public IvtSamplingSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public IvtSamplingSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new SmuSamplingSetup(), new MultiChannelBiasSetup(), new IvtSamplingMonitorSetup(), new AdcSetup(),
                new WaitTimeSetup(), new MultiChannelSpguSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected IvtSamplingSetupFunction(IvtSamplingSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new IvtSamplingSetupFunction(this);
    }
}
