using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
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
    /// What an SMU kind has: its qualifier, its A/D converters and its output envelope, the
    /// largest voltage, current and power it forces.
    /// </summary>
    public class SmuTraits
    {
        private SmuQualifier qualifier;
        private AdcTypeSet adcTypes;
        private double maxVoltage;
        private double maxCurrent;
        private double maxPower;

        public SmuTraits(SmuQualifier qualifier, double maxVoltage, double maxCurrent, double maxPower, params AdcType[] adcTypes)
        {
            this.qualifier = qualifier;
            this.adcTypes = new AdcTypeSet(adcTypes);
            this.maxVoltage = maxVoltage;
            this.maxCurrent = maxCurrent;
            this.maxPower = maxPower;
        }

        public SmuQualifier Qualifier => qualifier;

        public AdcTypeSet GetAdcTypes() => adcTypes;

        /// <summary>
        /// The largest voltage the unit forces or allows while the current is i.
        /// </summary>
        public double GetMaxVsFor(double i) => i == 0 ? maxVoltage : Math.Min(maxVoltage, maxPower / Math.Abs(i));

        /// <summary>
        /// The largest current the unit forces or allows while the voltage is v.
        /// </summary>
        public double GetMaxIsFor(double v) => v == 0 ? maxCurrent : Math.Min(maxCurrent, maxPower / Math.Abs(v));

        // The typical values offered for choice: 0 for a source, then 1, 2 and 5 of each decade
        // up to the largest value.
        public IQualifiedDouble[] GetTypicalVSources() => Typical(true, 0, maxVoltage);
        public IQualifiedDouble[] GetTypicalISources() => Typical(true, -9, maxCurrent);
        public IQualifiedDouble[] GetTypicalVCompliances() => Typical(false, 0, maxVoltage);
        public IQualifiedDouble[] GetTypicalICompliances() => Typical(false, -9, maxCurrent);

        private static IQualifiedDouble[] Typical(bool zero, int decade, double max)
        {
            List<IQualifiedDouble> values = new List<IQualifiedDouble>();
            if (zero) { values.Add(new QualifiedDouble(0)); }
            for (double value = 0; value < max; decade++)
            {
                foreach (double step in new double[] { 1, 2, 5 })
                {
                    value = decade < 0 ? step / Math.Pow(10, -decade) : step * Math.Pow(10, decade);
                    if (value >= max) { break; }
                    values.Add(new QualifiedDouble(value));
                }
            }
            values.Add(new QualifiedDouble(max));
            return values.ToArray();
        }
    }

    public class HrSmu : Smu, IHrSmu
    {
        public HrSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HrSmuQualifier(), 100, 0.1, 2, AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    /// <summary>
    /// A high-resolution SMU with an atto sense unit.
    /// </summary>
    public class AsHrSmu : Smu, IAsHrSmu
    {
        public AsHrSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new AsHrSmuQualifier(), 100, 0.1, 2, AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    public class MpSmu : Smu, IMpSmu
    {
        public MpSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new MpSmuQualifier(), 100, 0.1, 2, AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    public class HpSmu : Smu, IHpSmu
    {
        public HpSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HpSmuQualifier(), 200, 1, 20, AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    public class HcSmu : Smu, IHcSmu
    {
        public HcSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HcSmuQualifier(), 40, 1, 20, AdcType.HsAdc)) { }
    }

    /// <summary>
    /// Two high-current SMUs paired as one; it answers on the master's channel.
    /// </summary>
    public class DualHcSmu : Smu, IDualHcSmu
    {
        public DualHcSmu(HcSmu master)
            : base(master.Channel, (ModuleSlot)master.Slot, master.Model, master.Revision, new SmuTraits(new DualHcSmuQualifier(), 40, 2, 40, AdcType.HsAdc)) { }
    }

    public class HvSmu : Smu, IHvSmu
    {
        public HvSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new HvSmuQualifier(), 3000, 0.008, 12, AdcType.HsAdc)) { }
    }

    /// <summary>
    /// An SMU of the power fixture mainframe that drives the fixture's gate, current load or UHCU
    /// monitors.
    /// </summary>
    public class PfSmu : Smu
    {
        public PfSmu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, new SmuTraits(new PfSmuQualifier(), 100, 0.1, 2, AdcType.HrAdc, AdcType.HsAdc)) { }
    }

    /// <summary>
    /// An ultra-high-current unit behind the power fixture; the UHCU500A is its lower-current kind.
    /// </summary>
    public class Uhcu : Smu
    {
        public Uhcu(Channel channel, ModuleSlot slot, string model, string revision)
            : base(channel, slot, model, revision, model == "UHCU500A"
                ? new SmuTraits(new Uhcu500AQualifier(), 120, 500, 60000, AdcType.HsAdc)
                : new SmuTraits(new UhcuQualifier(), 60, 1500, 90000, AdcType.HsAdc)) { }
    }

    /// <summary>
    /// Stands for an SMU that is not installed: it answers on no channel.
    /// </summary>
    public class VirtualSmu : Smu
    {
        public VirtualSmu()
            : base(Channel.Null, null, "", "", new SmuTraits(new VirtualSmuQualifier(), 100, 0.1, 2)) { }
    }
}
