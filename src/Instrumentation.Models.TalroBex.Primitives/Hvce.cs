using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Configures the high-voltage current expander on the digital I/O port: its inputs take the
    /// installed HVCU and the HVSMU set, its output the path set.
    /// </summary>
    public class Hvce : Setup, IHvce
    {
        private HvcuConfiguration hvcu = new HvcuConfiguration();
        private HvceRouteConfiguration route = new HvceRouteConfiguration();

        public Hvce(ISetupContext context) : base(context)
        {
        }

        public HvcuConfiguration Hvcu => hvcu;
        public HvceRouteConfiguration Route => route;

        /// <summary>
        /// Sends the inputs and the path; throws InvalidResourceDescriptorException when no HVCU
        /// is installed or the HVSMU set is not in the configuration.
        /// </summary>
        public override void SetUp()
        {
            List<ChannelUnit> hvcus = Context.Configuration.Hvcus;
            if (hvcus.Count == 0) { throw new InvalidResourceDescriptorException(new ResourceDescriptor("HVCU")); }
            Context.Cuio.Write(new Erhvca { Hvcu = hvcus[0].Channel, HvSmu = ChannelOf(hvcu.HvSmu) });
            Context.Cuio.Write(new Erhvcr { Path = route.Path });
            ThrowOnError();
        }

        /// <summary>
        /// Sends nothing: the instrument releases the inputs when the expander leaves its control
        /// mode, and nothing is kept here from a set-up.
        /// </summary>
        public void TearDown()
        {
        }

        /// <summary>
        /// Every failure of a set-up throws from SetUp, so no condition is left to rethrow.
        /// </summary>
        public void ThrowOperableException()
        {
        }
    }
}
