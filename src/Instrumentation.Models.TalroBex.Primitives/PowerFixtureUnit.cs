using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of one unit of the power fixture. The fixture's own instance sends it
    /// when the fixture is set up; a copy from Preserve sends nothing.
    /// </summary>
    public abstract class PowerFixtureUnit
    {
        private PowerFixture fixture;

        public bool Enabled { get; set; }

        /// <summary>
        /// Sends the setting again while the fixture is set up, as a measurement may have changed
        /// it on the instrument.
        /// </summary>
        public void Sync() => fixture?.Sync(this);

        internal void Attach(PowerFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// The command that assigns the unit's inputs when it is enabled and releases them when
        /// not.
        /// </summary>
        internal abstract ICommand CreateCommand(PowerFixture fixture);

        protected PowerFixtureUnit Copy()
        {
            PowerFixtureUnit copy = (PowerFixtureUnit)MemberwiseClone();
            copy.fixture = null;
            return copy;
        }
    }
}
