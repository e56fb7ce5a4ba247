/*
 * Picks a zero-cancel item for an SMU descriptor by asking a shared, fixed list of providers in
 * order and returning the first non-null item, or null when no provider produces one. Subclasses
 * can override GetProviders to supply a different list or order.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class SmuZeroCancelItemProviderSet
    {
        /// <summary>
        /// Order matters: Create stops at the first provider that returns an item, so a provider
        /// placed later is reached only when every earlier one returns null.
        /// </summary>
        private static readonly SmuZeroCancelItemProvider[] itemProviders = {
            new AsHrSmuIOffsetCancelItemProvider(),
            new HrSmuIOffsetCancelItemProvider(),
            new HpSmuIOffsetCancelItemProvider(),
            new MpSmuIOffsetCancelItemProvider(),
            new HcSmuIOffsetCancelItemProvider(),
            new DualHcSmuIOffsetCancelItemProvider(),
            new HvSmuIOffsetCancelItemProvider()
        };

        public SmuZeroCancelItem Create(ISetupContext context, ISmuDescriptor dscr)
        {
            SmuZeroCancelItemProvider[] providers = this.GetProviders();
            foreach (SmuZeroCancelItemProvider provider in providers)
            {
                SmuZeroCancelItem item = provider.Create(context, dscr);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The default returns the single static array shared by all instances.
        /// </summary>
        protected virtual SmuZeroCancelItemProvider[] GetProviders()
        {
            return SmuZeroCancelItemProviderSet.itemProviders;
        }
    }
}
