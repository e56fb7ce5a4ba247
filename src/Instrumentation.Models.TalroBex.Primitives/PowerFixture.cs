using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Configures the power fixture on the digital I/O port: the UHCU, high-current, drain and gate
    /// inputs take the units set; the thermometer is read by the control.
    /// </summary>
    public class PowerFixture : Setup, IPowerFixture
    {
        private UhcuConfiguration uhcu = new UhcuConfiguration();
        private HcuConfiguration hcu = new HcuConfiguration();
        private PowerFixtureDrainConfiguration drain = new PowerFixtureDrainConfiguration();
        private PowerFixtureGateConfiguration gate = new PowerFixtureGateConfiguration();
        private PowerFixtureThermometerConfiguration thermometer = new PowerFixtureThermometerConfiguration();
        private bool setUp;

        public PowerFixture(ISetupContext context) : base(context)
        {
            foreach (PowerFixtureUnit unit in Units) { unit.Attach(this); }
        }

        public UhcuConfiguration Uhcu => uhcu;
        public HcuConfiguration Hcu => hcu;
        public PowerFixtureDrainConfiguration Drain => drain;
        public PowerFixtureGateConfiguration Gate => gate;
        public PowerFixtureThermometerConfiguration Thermometer => thermometer;

        private PowerFixtureUnit[] Units => new PowerFixtureUnit[] { uhcu, hcu, drain, gate };

        /// <summary>
        /// Assigns the inputs of the enabled units and releases the others; throws
        /// InvalidResourceDescriptorException for a unit not in the configuration.
        /// </summary>
        public override void SetUp()
        {
            setUp = false;
            foreach (PowerFixtureUnit unit in Units) { Context.Cuio.Write(unit.CreateCommand(this)); }
            ThrowOnError();
            setUp = true;
        }

        /// <summary>
        /// Sends nothing: the instrument releases the inputs when the fixture leaves its control
        /// mode. The units are not sent again until the next set-up.
        /// </summary>
        public void TearDown()
        {
            setUp = false;
        }

        /// <summary>
        /// Every failure of a set-up throws from SetUp, so no condition is left to rethrow.
        /// </summary>
        public void ThrowOperableException()
        {
        }

        internal void Sync(PowerFixtureUnit unit)
        {
            if (!setUp) { return; }
            Context.Cuio.Write(unit.CreateCommand(this));
            ThrowOnError();
        }

        /// <summary>
        /// The channel of the SMU, Channel.Null for an unassigned one.
        /// </summary>
        internal Channel Resolve(SmuDescriptor descriptor) => descriptor == null || descriptor.Name.Length == 0 ? Channel.Null : ChannelOf(descriptor);

        /// <summary>
        /// The channel of the first installed UHCU.
        /// </summary>
        internal Channel UhcuChannel()
        {
            List<ChannelUnit> uhcus = Context.Configuration.Uhcus;
            if (uhcus.Count == 0) { throw new InvalidResourceDescriptorException(new ResourceDescriptor("UHCU")); }
            return uhcus[0].Channel;
        }
    }
}
