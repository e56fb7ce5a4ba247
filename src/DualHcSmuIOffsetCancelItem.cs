/*
 * Supplies the zero-cancel item for SMUs that the configuration maps to an LPrimSvcIf.IDualHcSmu.
 * The provider's Test looks the descriptor up in the maskless map, and Create builds a
 * DualHcSmuIOffsetCancelItem only when that test passes. The item creates a DualHcSmuImDataDecoder
 * when constructed and overrides the base class's zero-cancel, data and ranging hooks.
 */
using System;
using LPrim = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using LIntr = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using SPrim = Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using SIntr = Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using SPrimSvcIf = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using LPrimSvcIf = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using LFnSvcIf = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using SFnSvcIf = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class DualHcSmuIOffsetCancelItem : SmuZeroCancelItem, LFnSvcIf.IDualHcSmuIOffsetCancelItem
    {
        public DualHcSmuIOffsetCancelItem(LPrim.ISetupContext context, SPrimSvcIf.ISmuDescriptor target) : base(context, target)
        {
            decoder = new LPrim.DualHcSmuImDataDecoder();
        }

        protected override bool ApplyZeroCancel()
        {
            return false;
        }

        protected override void ClearData()
        {
        }

        protected override void UpdateData(Zeros zero, LIntr.DataFmt1XBin8B data)
        {
        }

        protected override LIntr.SmuImRanging FindRanging(Zeros zero)
        {
            return null;
        }

        private LPrim.DualHcSmuImDataDecoder decoder;
    }

    public class DualHcSmuIOffsetCancelItemProvider : SmuZeroCancelItemProvider
    {
        /// <summary>
        /// A descriptor absent from the maskless map raises ArgumentOutOfRangeException, which is
        /// caught and yields false, the same result as a mapped unit that is not an IDualHcSmu.
        /// </summary>
        public override bool Test(LPrim.ISetupContext context, SPrimSvcIf.ISmuDescriptor dscr)
        {
            try
            {
                return context.Configuration.MasklessMap[dscr] is LPrimSvcIf.IDualHcSmu;
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            return false;
        }

        public override SmuZeroCancelItem Create(LPrim.ISetupContext context, SPrimSvcIf.ISmuDescriptor dscr)
        {
            // Returns null for non-matching descriptors, so callers must handle a null item.
            if (!Test(context, dscr))
            {
                return null;
            }

            return new DualHcSmuIOffsetCancelItem(context, dscr);
        }
    }
}
