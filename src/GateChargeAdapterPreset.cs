/*
 * Wraps a GateChargeAdapterConfiguration for persistence; the constructor and setter both replace
 * null with a default configuration, so Configuration is never null.
 */
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class GateChargeAdapterPreset
    {
        GateChargeAdapterConfiguration configuration;
    
        public GateChargeAdapterPreset() : this(null)
        {        
        }

        public GateChargeAdapterPreset(GateChargeAdapterConfiguration configuration)
        {
            this.configuration = (configuration == null)? new GateChargeAdapterConfiguration() : configuration;
        }

        public GateChargeAdapterConfiguration Configuration
        {
            get{ return this.configuration; }
            set{ this.configuration = (value == null)? new GateChargeAdapterConfiguration() : value; }
        }
    }
}
