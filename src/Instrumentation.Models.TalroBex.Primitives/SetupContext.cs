/*
 * Keeps the control unit connection and the unit configuration built from it, so setups reach the
 * instrument and its retained channel ports through one shared context.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    public class SetupContext : ISetupContext
    {
        private IControlUnitIO cuio;
        private UnitConfiguration configuration;

        /// <summary>
        /// Reads the unit configuration from the instrument.
        /// </summary>
        public SetupContext(IControlUnitIO cuio)
        {
            this.cuio = cuio;
            // Built once, when the context is made; every caller of Configuration and Retention
            // shares this one object.
            configuration = new UnitConfiguration(cuio);
        }

        public IControlUnitIO Cuio => cuio;
        public UnitConfiguration Configuration => configuration;
        public ChannelUnitPortCollection Retention => configuration.Retention;
    }
}
