using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Configures the ultra-high-voltage expander on the digital I/O port: the SMUs set drive its
    /// voltage and measure its current.
    /// </summary>
    public class Uhve : Setup, IUhve
    {
        private UhvuConfiguration uhvu = new UhvuConfiguration();

        public Uhve(ISetupContext context) : base(context)
        {
        }

        public UhvuConfiguration Uhvu => uhvu;

        /// <summary>
        /// Sends the SMUs; throws InvalidResourceDescriptorException for one not in the
        /// configuration.
        /// </summary>
        public override void SetUp()
        {
            Context.Cuio.Write(new Eruhva { VSmu = ChannelOf(uhvu.VSmu), ISmu = ChannelOf(uhvu.ISmu) });
            ThrowOnError();
        }

        /// <summary>
        /// Sends nothing: the instrument releases the SMUs when the expander leaves its control
        /// mode, and nothing is kept here from a set-up.
        /// </summary>
        public void TearDown()
        {
        }
    }
}
