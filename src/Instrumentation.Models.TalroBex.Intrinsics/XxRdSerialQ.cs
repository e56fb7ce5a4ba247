using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Service command, in extended command mode only: reads the serial of the atto sense unit in
    /// a slot, either from the unit mounted now (HrSmu) or as the SMU recorded it (LocalAsu). The
    /// reply is the serial, empty when there is none.
    /// </summary>
    public class XxRdSerialQ : Command
    {
        public enum Targets
        {
            HrSmu,
            LocalAsu,
        }

        private Targets target;
        private ISlot slot;

        public XxRdSerialQ(Targets target, ISlot slot) : base("XXRDSERIAL?")
        {
            this.target = target;
            this.slot = slot;
        }

        protected override object[] GetParameters() => new object[] { target, slot };
    }
}
