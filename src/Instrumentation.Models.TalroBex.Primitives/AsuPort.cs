using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The port of an SMU with an atto sense unit, whose path is fixed at the SMU or at the AUX
    /// input. It takes its retention from the port map it is registered in.
    /// </summary>
    public abstract class AsuPort : ChannelUnitPort
    {
        private Sap.Paths path;

        protected AsuPort(AsHrSmu smu, Sap.Paths path) : base(smu.Channel, null)
        {
            this.path = path;
        }

        /// <summary>
        /// Sets the unit's path on the instrument.
        /// </summary>
        public void Stabilize(IControlUnitIO cuio)
        {
            cuio.Write(new Sap { Channel = Channel, Path = path });
        }
    }

    public class SmuFixedAsuPort : AsuPort
    {
        public SmuFixedAsuPort(AsHrSmu smu) : base(smu, Sap.Paths.Smu)
        {
        }
    }

    public class AuxBasedAsuPort : AsuPort
    {
        public AuxBasedAsuPort(AsHrSmu smu) : base(smu, Sap.Paths.Aux)
        {
        }
    }
}
