using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The C-V sweep as the host builds it: every setup new, to be filled in through the
    /// properties.
    /// </summary>
    [XmlRoot("CvSweepSetupFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("0CCF49F8-BD79-4265-AD90-458EB534429F")]
    public class CvSweepSetupFunction : CvSweepSetupFunctionBase
    {
        /// <summary>
        /// On the global context; for XML.
        /// </summary>
        public CvSweepSetupFunction() : this(Setup.GlobalContext)
        {
        }

        public CvSweepSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(), new CvSweepSourceSetup(), new MultiChannelBiasSetup(), new CmuImpedanceModeSetup(), new CvSweepMonitorSetup(),
                new CvSweepTimingSetup(), new CmuAdcSetup(), new AdcSetup(), new WaitTimeSetup(), new SelectorSemiconductorRelaySetup())
        {
        }

        protected CvSweepSetupFunction(CvSweepSetupFunction x) : base(x)
        {
        }

        public override object Clone() => new CvSweepSetupFunction(this);
    }
}
