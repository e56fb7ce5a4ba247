#region Using Directives

using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;

#endregion

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    #region Class PowerFixturePreset

    /// <summary>
    /// Represents the power fixture preset data.
    /// </summary>
    public class PowerFixturePreset
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the PowerFixturePreset class.
        /// </summary>
        public PowerFixturePreset() :this( false, null, null, null, null, null )
        {}

        /// <summary>
        /// Initializes a new instance of the PowerFixturePreset class.
        /// </summary>
        public PowerFixturePreset(
            bool autoDetectionEnabled,
            UhcuConfiguration uhcu,   
            HcuConfiguration hcu,     
            PowerFixtureDrainConfiguration drain,
            PowerFixtureGateConfiguration gate,  
            PowerFixtureThermometerConfiguration thermometer )
        {
            // The parameterless constructor passes false here, so a new preset starts with auto
            // detection off.
            this.autoDetectionEnabled = autoDetectionEnabled;

            // A null argument becomes a fresh default configuration. The parameterless constructor
            // relies on this by passing null for all five, so every part exists afterwards.
            this.uhcu = uhcu == null ? new UhcuConfiguration() : uhcu;
            this.hcu = hcu == null ? new HcuConfiguration() : hcu;
            this.drain = drain == null ? new PowerFixtureDrainConfiguration() : drain;
            this.gate = gate == null ? new PowerFixtureGateConfiguration() : gate;
            this.thermometer = thermometer == null ? new PowerFixtureThermometerConfiguration() : thermometer;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the automatic detection enable or disable.
        /// </summary>
        public bool AutoDetectionEnabled
        {
            // Plain flag with no substitution. The configuration properties below are the ones
            // with a null rule.
            get { return autoDetectionEnabled; }
            set { autoDetectionEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the UHCU configuration.
        /// </summary>
        public UhcuConfiguration Uhcu
        {
            get { return uhcu; }
            // Assigning null installs a new default instead of storing null, so this getter never
            // returns null. The other configuration setters follow the same rule, and code that
            // reads sub-settings can skip null checks.
            set { uhcu = value == null ? new UhcuConfiguration(  ) : value; }
        }

        /// <summary>
        /// Gets or sets the HCU configuration.
        /// </summary>
        public HcuConfiguration Hcu
        {
            get { return hcu; }
            set { hcu = value == null ? new HcuConfiguration(  ) : value; }
        }

        /// <summary>
        /// Gets or sets the drain configuration.
        /// </summary>
        public PowerFixtureDrainConfiguration Drain
        {
            get { return drain; }
            set { drain = value == null ? new PowerFixtureDrainConfiguration(  ) : value; }
        }

        /// <summary>
        /// Gets or sets the gate configuration.
        /// </summary>
        public PowerFixtureGateConfiguration Gate
        {
            get { return gate; }
            set { gate = value == null ? new PowerFixtureGateConfiguration(  ) : value; }
        }

        /// <summary>
        /// Gets or sets the thermometer configuration.
        /// </summary>
        public PowerFixtureThermometerConfiguration Thermometer
        {
            get { return thermometer; }
            set { thermometer = value == null ? new PowerFixtureThermometerConfiguration(  ) : value; }
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// Each field is set in the constructor and only replaced through the setters above, which
        /// keep every configuration field non-null.
        /// </summary>
        bool autoDetectionEnabled;
        UhcuConfiguration uhcu;
        HcuConfiguration hcu;

        PowerFixtureDrainConfiguration drain;
        PowerFixtureGateConfiguration gate;
        PowerFixtureThermometerConfiguration thermometer;
        #endregion
    }
    #endregion
}
