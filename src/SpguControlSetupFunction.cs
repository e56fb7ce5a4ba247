using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The pulse generator run with biases and its monitor as the host builds it: every setup
    /// new, to be filled in through the properties.
    /// </summary>
    [XmlRoot("SpguControlSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("A3F5D1C8-7B26-4E90-9D14-C2E86B5F3A71")]
    public class SpguControlSetupFunction : SpguControlSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public SpguControlSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public SpguControlSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new MultiChannelBiasSetup(), new MultiChannelSpguSetup(), new SpguControlMonitorSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected SpguControlSetupFunction(SpguControlSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new SpguControlSetupFunction(this);
    }
}
