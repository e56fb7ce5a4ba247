using System.Collections.Generic;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// The A/D converter a channel measures with.
    /// </summary>
    public enum AdcType
    {
        HsAdc = 0,
        HrAdc = 1,
    }

    /// <summary>
    /// The A/D converters a unit has.
    /// </summary>
    public class AdcTypeSet
    {
        private List<AdcType> types;

        public AdcTypeSet(params AdcType[] types)
        {
            this.types = new List<AdcType>(types);
        }

        public bool Contains(AdcType type) => types.Contains(type);
    }

    /// <summary>
    /// Selects the A/D converter of a channel.
    /// </summary>
    public class Aad : Command
    {
        public Aad() : base("AAD")
        {
        }

        public Channel Channel { get; set; }
        public AdcType AdcType { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, AdcType };
    }

    /// <summary>
    /// Sets the integration time of an A/D converter as a count of power line cycles.
    /// </summary>
    public abstract class Ait : Command
    {
        private const int PlcMode = 2;

        private AdcType adcType;

        protected Ait(AdcType adcType) : base("AIT")
        {
            this.adcType = adcType;
        }

        public int Coeff { get; set; }

        protected override object[] GetParameters() => new object[] { adcType, PlcMode, Coeff };
    }

    public class AitHrPlc : Ait
    {
        public AitHrPlc() : base(AdcType.HrAdc)
        {
        }
    }

    public class AitHsPlc : Ait
    {
        public AitHsPlc() : base(AdcType.HsAdc)
        {
        }
    }
}
