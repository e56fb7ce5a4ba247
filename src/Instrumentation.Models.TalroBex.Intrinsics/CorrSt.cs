/*
 * Each subclass passes its fixed CorrTraits type code to the base, so a caller picks only the
 * channel and the Switch state.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Switches one correction of a CMU channel on or off.
    /// </summary>
    public abstract class CorrSt : Command
    {
        private CorrTraits.Types type;

        protected CorrSt(CorrTraits.Types type) : base("CORRST")
        {
            this.type = type;
        }

        public Channel Channel { get; set; }
        public Switch Mode { get; set; }

        /// <summary>
        /// The parameters go in the order channel, correction type, switch; CorrStLoad with Mode On
        /// carries the Load code 3 between the channel and the switch.
        /// </summary>
        protected override object[] GetParameters() => new object[] { Channel, type, Mode };
    }

    public class CorrStOpen : CorrSt
    {
        public CorrStOpen() : base(CorrTraits.Types.Open)
        {
        }
    }

    public class CorrStShort : CorrSt
    {
        public CorrStShort() : base(CorrTraits.Types.Short)
        {
        }
    }

    public class CorrStLoad : CorrSt
    {
        public CorrStLoad() : base(CorrTraits.Types.Load)
        {
        }
    }
}
