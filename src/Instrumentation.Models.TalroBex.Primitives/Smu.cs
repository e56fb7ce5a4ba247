using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A source/monitor unit; it keeps the zero-current offset that corrects its low-current
    /// readings.
    /// </summary>
    public abstract class Smu : ChannelUnit
    {
        private SmuTraits traits;
        private SmuIOffsetInfo iOffsetInfo;

        protected Smu(Channel channel, ModuleSlot slot, string model, string revision, SmuTraits traits)
            : base(channel, slot, model, revision)
        {
            this.traits = traits;
        }

        public SmuTraits Traits => traits;
        /// <summary>
        /// True while an offset correction is stored.
        /// </summary>
        public bool IOffsetCancelApplicable => iOffsetInfo != null;
        public SmuIOffsetInfo IOffsetInfo => iOffsetInfo;

        /// <summary>
        /// Stores the offset correction; null removes it.
        /// </summary>
        public void SetIOffsetInfo(SmuIOffsetInfo info)
        {
            iOffsetInfo = info;
        }
    }

    /// <summary>
    /// What an SMU kind has: its qualifier and its A/D converters.
    /// </summary>
    public class SmuTraits
    {
        private SmuQualifier qualifier;
        private AdcTypeSet adcTypes;

        public SmuTraits(SmuQualifier qualifier, params AdcType[] adcTypes)
        {
            this.qualifier = qualifier;
            this.adcTypes = new AdcTypeSet(adcTypes);
        }

        public SmuQualifier Qualifier => qualifier;

        public AdcTypeSet GetAdcTypes() => adcTypes;
    }

    public class HrSmu : Smu, IHrSmu
    {
        public HrSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HrSmuQualifier(), AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    /// <summary>
    /// A high-resolution SMU with an atto sense unit.
    /// </summary>
    public class AsHrSmu : Smu, IAsHrSmu
    {
        public AsHrSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new AsHrSmuQualifier(), AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    public class MpSmu : Smu, IMpSmu
    {
        public MpSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new MpSmuQualifier(), AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    public class HpSmu : Smu, IHpSmu
    {
        public HpSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HpSmuQualifier(), AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    public class HcSmu : Smu, IHcSmu
    {
        public HcSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HcSmuQualifier(), AdcType.HsAdc)) { }
    }

    /// <summary>
    /// Two high-current SMUs paired as one; it answers on the master's channel.
    /// </summary>
    public class DualHcSmu : Smu, IDualHcSmu
    {
        public DualHcSmu(HcSmu master)
            : base(master.Channel, (ModuleSlot)master.Slot, master.Model, master.Revision, new SmuTraits(new DualHcSmuQualifier(), AdcType.HsAdc)) { }
    }

    public class HvSmu : Smu, IHvSmu
    {
        public HvSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HvSmuQualifier(), AdcType.HsAdc)) { }
    }
}
