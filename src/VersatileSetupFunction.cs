using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The versatile measurement as the host builds it: every setup new, the procedure's steps to
    /// be added to its sequence.
    /// </summary>
    [XmlRoot("VersatileSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("2939481B-0F99-4C9E-A0F4-748D9CD24FD5")]
    public class VersatileSetupFunction : VersatileSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public VersatileSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public VersatileSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new VersatileProcedureSetup(), new VersatileMonitorSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected VersatileSetupFunction(VersatileSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new VersatileSetupFunction(this);
    }
}
