namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The port of an SMU whose atto sense unit is switched through the AUX path; such a port
    /// cannot stand by.
    /// </summary>
    public class AuxBasedAsuPort : ChannelUnitPort
    {
        public AuxBasedAsuPort(ChannelUnitPort port) : base(port)
        {
        }
    }

}
