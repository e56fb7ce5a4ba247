/*
 * A zero-cancel item for one SMU that keeps a single raw current offset measured on the fixed 1 nA
 * range. FindRanging and UpdateData act only on Zeros.Im1nARangeOffset. ApplyZeroCancel checks the
 * stored offset and then sends it to the SMU together with the line frequency and the integration
 * count.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class MpSmuIOffsetCancelItem : SmuZeroCancelItem, IMpSmuIOffsetCancelItem
    {
        private DataFmt1XBin8B offset1nA;
        private MpSmuImDataDecoder decoder;

        public MpSmuIOffsetCancelItem(ISetupContext context, ISmuDescriptor target) : base(context, target)
        {
            // The offset starts Empty, so ApplyZeroCancel refuses until a measurement is stored,
            // and the decoder is fixed to AdcType.HrAdc for every later decode.
            offset1nA = DataFmt1XBin8B.Empty;
            (decoder = new MpSmuImDataDecoder()).SetAdcType(AdcType.HrAdc);
        }

        public IQualifiedDouble Offset1nARange => Get1nARangeValue();

        protected override bool ApplyZeroCancel()
        {
            // Returning false leaves the SMU untouched when no offset is stored or its decoded
            // value carries a validity description.
            if (!TestIOffsetConsistency())
            {
                return false;
            }
            var smu = SecureSmu(target);
            var info = new SmuIOffsetInfo();
            info.Plc = Context.Cuio.LineFrequency;
            info.IntegPlcCount = integPlcCount;
            info.Im1nARange = offset1nA;
            smu.SetIOffsetInfo(info);
            return true;
        }

        protected override void ClearData()
        {
            offset1nA = DataFmt1XBin8B.Empty;
        }

        protected override void UpdateData(Zeros zero, DataFmt1XBin8B data)
        {
            switch (zero)
            {
                // Any other zero is ignored, so only this case changes the stored offset.
                case Zeros.Im1nARangeOffset: offset1nA = data; break;
            }
        }

        protected override SmuImRanging FindRanging(Zeros zero)
        {
            switch (zero)
            {
                case Zeros.Im1nARangeOffset: return SmuImRanging.Im1nAFixed;
            }
            // null for every zero this item does not handle.
            return null;
        }

        private IQualifiedDouble Get1nARangeValue()
        {
            // An Empty offset returns nan without being decoded.
            if (!offset1nA.Equals(DataFmt1XBin8B.Empty))
            {
                return GetDataWithState(decoder.Decode(offset1nA), Zeros.Im1nARangeOffset);
            }
            return nan;
        }

        private bool TestIOffsetConsistency()
        {
            // && short-circuits, so an unset offset fails without being decoded, and a set one
            // passes only if its validity description is empty.
            return !offset1nA.Equals(DataFmt1XBin8B.Empty) && Get1nARangeValue().Validity.Description.Length == 0;
        }
    }
}
