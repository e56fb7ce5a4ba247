/*
 * Holds the bias setup of one source-measure channel that can be put on standby. It keeps a
 * voltage-source intrinsic and a current-source intrinsic side by side, and routes Source,
 * Compliance, their typical-value lists, unit names and Verify to whichever one the current mode
 * selects. Setting the mode rebinds a group of delegate fields, so each property reaches the
 * matching intrinsic without branching on every call. Changing the unit resolves a new Smu through
 * a replaceable query; both intrinsics share that Smu, and its traits supply typical values and
 * the limits applied by ConformToUnit.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    #region StandbyChannelAssignment

    /// <summary>
    /// Both intrinsics are kept whether or not they are in effect, so switching modes back and
    /// forth preserves the values entered for each.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("StandbyChannelAssignment", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class StandbyChannelAssignment : InterOpModels.AutoMarshalByRefObject,
        Spa.Functions.ServiceInterface.IStandbyChannelAssignment
    {
        #region Private data

        /// <summary>
        /// The three query fields are never null, because their setters substitute the static
        /// defaults when given null.
        /// </summary>
        private UnitCandidatesQuery queryUnits;
        private ChannelUnitQuery querySmu;
        private StandbyAvailabilityQuery querySmuCanStandby;
        private SmuDescriptor unit;
        private Descriptor mode;
        private bool standby;
        private SmuVStepBiasIntrinsic vBiasIntrinsic;
        private SmuIStepBiasIntrinsic iBiasIntrinsic;
        /// <summary>
        /// Always refers to either vBiasIntrinsic or iBiasIntrinsic, and is reassigned only by
        /// SwitchToVMode and SwitchToIMode.
        /// </summary>
        private SetupIntrinsic effectiveIntrinsic;
        /// <summary>
        /// Shared by both intrinsics; ResolveSmu replaces it and pushes the new instance into each
        /// of them.
        /// </summary>
        private Smu smu;

        private delegate IQualifiedDouble GetQualifiedDoubleDelegate();
        private delegate void SetQualifiedDoubleDelegate(IQualifiedDouble d);
        private delegate IQualifiedDouble[] GetQualifiedDoubleArrayDelegate();
        private delegate PhysicalUnit GetPhysicalUnitDelegate();
        private delegate void InspectDelegate();

        /// <summary>
        /// These nine delegates are always rebound together, so source, compliance, their lists,
        /// their units and inspection all follow the same mode.
        /// </summary>
        private GetQualifiedDoubleDelegate getSource;
        private SetQualifiedDoubleDelegate setSource;
        private GetQualifiedDoubleArrayDelegate getSources;
        private GetPhysicalUnitDelegate getSourceUnit;
        private GetQualifiedDoubleDelegate getCompliance;
        private SetQualifiedDoubleDelegate setCompliance;
        private GetQualifiedDoubleArrayDelegate getCompliances;
        private GetPhysicalUnitDelegate getComplianceUnit;
        private InspectDelegate inspect;

        #endregion


        #region Constructor

        /// <summary>
        /// Binds the V-mode delegates directly instead of calling SetMode, which matches mode
        /// because Default.Mode is OpMode.V.
        /// </summary>
        public StandbyChannelAssignment()
        {
            unit = SmuDescriptor.CreateVirtual();
            mode = Default.Mode;
            standby = false;

            vBiasIntrinsic = new SmuVStepBiasIntrinsic();
            vBiasIntrinsic.Source = Default.VSource;
            vBiasIntrinsic.Compliance = Default.ICompliance;

            iBiasIntrinsic = new SmuIStepBiasIntrinsic();
            iBiasIntrinsic.Source = Default.ISource;
            iBiasIntrinsic.Compliance = Default.VCompliance;

            // Until callers install their own queries, Units holds only the current unit, the Smu
            // is a VirtualSmu and CanStandby is false.
            queryUnits = GetSingleton;
            querySmu = GetVirtualSmu;
            querySmuCanStandby = GetFalse;

            // The Smu is created after both intrinsics exist so it can be attached to each of them
            // at once.
            smu = new VirtualSmu();
            vBiasIntrinsic.Smu = smu;
            iBiasIntrinsic.Smu = smu;

            effectiveIntrinsic = vBiasIntrinsic;

            getSource = GetVSource;
            setSource = SetVSource;
            getSources = GetVSources;
            getSourceUnit = GetVUnit;
            getCompliance = GetICompliance;
            setCompliance = SetICompliance;
            getCompliances = GetICompliances;
            getComplianceUnit = GetIUnit;
            inspect = InspectV;
        }

        #endregion

        #region Public properties

        public SmuVStepBiasIntrinsic VBiasIntrinsic
        {
            get { return vBiasIntrinsic; }
            // Calling SetMode with the unchanged mode refreshes effectiveIntrinsic, which would
            // otherwise still point at the replaced object when V mode is active.
            set
            {
                Throw.ForNull(value);
                vBiasIntrinsic = value;
                value.Smu = smu;
                SetMode(mode);
            }
        }

        public SmuIStepBiasIntrinsic IBiasIntrinsic
        {
            get { return iBiasIntrinsic; }
            set
            {
                Throw.ForNull(value);
                iBiasIntrinsic = value;
                value.Smu = smu;
                SetMode(mode);
            }
        }

        public SetupIntrinsic EffectiveIntrinsic
        {
            get { return effectiveIntrinsic; }
        }

        public Smu Smu
        {
            get { return smu; }
        }

        IDescriptor Spa.Functions.ServiceInterface.IStandbyChannelAssignment.Unit
        {
            get { return unit; }
            // A value that is not an SmuDescriptor becomes null through the cast and is then
            // rejected by the null check in SetUnit.
            set { SetUnit(value as SmuDescriptor); }
        }

        public SmuDescriptor Unit
        {
            get { return unit; }
            set { SetUnit(value); }
        }

        IDescriptorSet Spa.Functions.ServiceInterface.IStandbyChannelAssignment.Units
        {
            // Recomputed on every read from the current unit rather than cached.
            get { return queryUnits(unit); }
        }

        public SmuDescriptorSet Units
        {
            get { return queryUnits(unit); }
        }

        IDescriptor Spa.Functions.ServiceInterface.IStandbyChannelAssignment.Mode
        {
            get { return mode; }
            // The value must be one of the modes the current unit supports; Verify also swaps it
            // for the matching instance from that set.
            set { SetMode(Verify(value)); }
        }

        public Descriptor Mode
        {
            get { return mode; }
            set { SetMode(Verify(value)); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public IDescriptorSet Modes
        {
            // Built fresh from the unit's output modes on each read, so it follows unit changes.
            get { return GetModes(unit); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public IQualifiedDouble Source
        {
            get { return getSource(); }
            set
            {
                Throw.ForNull(value);
                setSource(value);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public IQualifiedDouble[] Sources
        {
            get { return getSources(); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string SourceUnit
        {
            get { return getSourceUnit().ToString(); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public IQualifiedDouble Compliance
        {
            get { return getCompliance(); }
            set
            {
                Throw.ForNull(value);
                setCompliance(value);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public IQualifiedDouble[] Compliances
        {
            get { return getCompliances(); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string ComplianceUnit
        {
            get { return getComplianceUnit().ToString(); }
        }

        
        /// <summary>
        /// Stored as given; no other member here reads it, and CanStandby does not constrain it.
        /// </summary>
        public bool Standby
        {
            get { return standby; }
            set { standby = value; }
        }

        public bool CanStandby
        {
            // Asks the query about the current Smu on every read, so the answer follows unit and
            // query changes.
            get { return querySmuCanStandby(smu); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Enforces the limits on <see cref="VBiasIntrinsic"/> and <see cref="IBiasIntrinsic"/> imposed by the traits of the <see cref="Smu"/>.
        /// </summary>
        public void ConformToUnit()
        {
            // The two clamps are independent, so both intrinsics are brought within limits
            // whichever mode is active.
            ConformVBiasToUnit();
            ConformIBiasToUnit();
        }

        public void Verify()
        {
            // Only the intrinsic for the current mode is inspected; the other one is not checked.
            inspect();
        }

        #endregion

        #region Unit query

        public delegate SmuDescriptorSet UnitCandidatesQuery(SmuDescriptor unit);

        public void SetUnitCandidatesQuery(UnitCandidatesQuery query)
        {
            // Null restores the default, whose set holds just the current unit.
            queryUnits = query ?? GetSingleton;
        }

        #endregion

        #region SMU query

        public delegate Smu ChannelUnitQuery(SmuDescriptor unit);

        public void SetChannelUnitQuery(ChannelUnitQuery query)
        {
            querySmu = query ?? GetVirtualSmu;
            // Resolves again at once, so Smu reflects the new query without waiting for a unit
            // change.
            ResolveSmu();
        }

        #endregion

        #region CanStandby query

        public delegate bool StandbyAvailabilityQuery(Smu smu);

        public void SetStandbyAvailabilityQuery(StandbyAvailabilityQuery query)
        {
            querySmuCanStandby = query ?? GetFalse;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The source is clamped first, keeping its sign, to GetMaxVsFor(0.0). The compliance limit
        /// is then looked up at that possibly clamped source. For example, if GetMaxVsFor(0.0)
        /// returned 100 and the source was -150, the source becomes -1 * 100 = -100, and the
        /// compliance is compared against GetMaxIsFor(-100).
        /// </summary>
        private void ConformVBiasToUnit()
        {
            var traits = smu.Traits;

            if (Math.Abs(vBiasIntrinsic.Source.Value) > traits.GetMaxVsFor(0.0))
            {
                // The modified value is assigned back through the Source setter, so the intrinsic
                // receives the clamped number.
                var d = vBiasIntrinsic.Source;
                d.Value = Math.Sign(vBiasIntrinsic.Source.Value) * traits.GetMaxVsFor(0.0);
                vBiasIntrinsic.Source = d;
            }

            if (Math.Abs(vBiasIntrinsic.Compliance.Value) > traits.GetMaxIsFor(vBiasIntrinsic.Source.Value))
            {
                var d = vBiasIntrinsic.Compliance;
                d.Value = Math.Sign(vBiasIntrinsic.Compliance.Value) * traits.GetMaxIsFor(vBiasIntrinsic.Source.Value);
                vBiasIntrinsic.Compliance = d;
            }
        }

        /// <summary>
        /// Mirrors ConformVBiasToUnit with the roles swapped: the current source is clamped by
        /// GetMaxIsFor(0.0), and the voltage compliance by GetMaxVsFor at that source.
        /// </summary>
        private void ConformIBiasToUnit()
        {
            var traits = smu.Traits;

            if (Math.Abs(iBiasIntrinsic.Source.Value) > traits.GetMaxIsFor(0.0))
            {
                var d = iBiasIntrinsic.Source;
                d.Value = Math.Sign(iBiasIntrinsic.Source.Value) * traits.GetMaxIsFor(0.0);
                iBiasIntrinsic.Source = d;
            }

            if (Math.Abs(iBiasIntrinsic.Compliance.Value) > traits.GetMaxVsFor(iBiasIntrinsic.Source.Value))
            {
                var d = iBiasIntrinsic.Compliance;
                d.Value = Math.Sign(iBiasIntrinsic.Compliance.Value) * traits.GetMaxVsFor(iBiasIntrinsic.Source.Value);
                iBiasIntrinsic.Compliance = d;
            }
        }

        private void SetUnit(SmuDescriptor unit)
        {
            Throw.ForNull(unit);
            this.unit = unit;
            ResolveSmu();
        }

        /// <summary>
        /// Only an ArgumentException from the query falls back to a VirtualSmu; any other exception
        /// propagates before the intrinsics are updated.
        /// </summary>
        private void ResolveSmu()
        {
            try
            {
                smu = querySmu(unit);
            }
            catch (ArgumentException)
            {
                smu = new VirtualSmu();
            }

            // Both intrinsics get the Smu, so the inactive one also tracks the current unit.
            vBiasIntrinsic.Smu = smu;
            iBiasIntrinsic.Smu = smu;
        }

        /// <summary>
        /// Returns the instance held in the unit's mode set rather than the caller's object. It
        /// throws ArgumentException when the unit supports no equal mode, as happens for every
        /// value when the set is empty.
        /// </summary>
        private Descriptor Verify(IDescriptor value)
        {
            Throw.ForNull(value);

            var modes = GetModes(unit);
            var index = modes.IndexOf(value);

            if (index < 0)
                throw new ArgumentException();

            return (Descriptor) modes[index];
        }

        private void SetMode(Descriptor mode)
        {
            Throw.ForNull(mode);

            // Only OpMode.V and OpMode.I are accepted. The field is assigned only after a switch
            // succeeds, so a rejected descriptor leaves mode and the delegates unchanged.
            if (mode.Equals(OpMode.V))
                SwitchToVMode();
            else if (mode.Equals(OpMode.I))
                SwitchToIMode();
            else
                throw new ArgumentException();

            this.mode = mode;
        }

        private void SwitchToVMode()
        {
            effectiveIntrinsic = vBiasIntrinsic;

            getSource = GetVSource;
            setSource = SetVSource;
            getSources = GetVSources;
            getSourceUnit = GetVUnit;
            getCompliance = GetICompliance;
            setCompliance = SetICompliance;
            getCompliances = GetICompliances;
            getComplianceUnit = GetIUnit;
            inspect = InspectV;
        }

        private void SwitchToIMode()
        {
            effectiveIntrinsic = iBiasIntrinsic;

            getSource = GetISource;
            setSource = SetISource;
            getSources = GetISources;
            getSourceUnit = GetIUnit;
            getCompliance = GetVCompliance;
            setCompliance = SetVCompliance;
            getCompliances = GetVCompliances;
            getComplianceUnit = GetVUnit;
            inspect = InspectI;
        }

        private IQualifiedDouble GetVSource()
        {
            return vBiasIntrinsic.Source;
        }

        private void SetVSource(IQualifiedDouble d)
        {
            vBiasIntrinsic.Source = d;
        }

        /// <summary>
        /// The typical-value lists come from the current Smu's traits, so they change when the unit
        /// resolves to a different Smu.
        /// </summary>
        private IQualifiedDouble[] GetVSources()
        {
            return smu.Traits.GetTypicalVSources();
        }

        private IQualifiedDouble GetICompliance()
        {
            return vBiasIntrinsic.Compliance;
        }

        private void SetICompliance(IQualifiedDouble d)
        {
            vBiasIntrinsic.Compliance = d;
        }

        private IQualifiedDouble[] GetICompliances()
        {
            return smu.Traits.GetTypicalICompliances();
        }

        private PhysicalUnit GetIUnit()
        {
            return PhysicalUnit.Current;
        }

        private void InspectV()
        {
            vBiasIntrinsic.Inspect();
        }

        private IQualifiedDouble GetISource()
        {
            return iBiasIntrinsic.Source;
        }

        private void SetISource(IQualifiedDouble d)
        {
            iBiasIntrinsic.Source = d;
        }

        private IQualifiedDouble[] GetISources()
        {
            return smu.Traits.GetTypicalISources();
        }

        private IQualifiedDouble GetVCompliance()
        {
            return iBiasIntrinsic.Compliance;
        }

        private void SetVCompliance(IQualifiedDouble d)
        {
            iBiasIntrinsic.Compliance = d;
        }

        private IQualifiedDouble[] GetVCompliances()
        {
            return smu.Traits.GetTypicalVCompliances();
        }

        private PhysicalUnit GetVUnit()
        {
            return PhysicalUnit.Voltage;
        }

        private void InspectI()
        {
            iBiasIntrinsic.Inspect();
        }


        /// <summary>
        /// Default candidate query: wraps the given unit in a one-element set.
        /// </summary>
        private static SmuDescriptorSet GetSingleton(SmuDescriptor unit)
        {
            return new SmuDescriptorSet(new[] {unit});
        }

        private static Smu GetVirtualSmu(SmuDescriptor unit)
        {
            return new VirtualSmu();
        }

        private static bool GetFalse(Smu smu)
        {
            return false;
        }

        private static IDescriptorSet GetModes(SmuDescriptor unit)
        {
            var set = new DescriptorSet();
            var modes = unit.Qualifier.OutputModes;

            if (modes.Contains(SmuOutputModeDescriptor.V) || modes.Contains(SmuOutputModeDescriptor.VPulse))
                set.Add(OpMode.V);

            if (modes.Contains(SmuOutputModeDescriptor.I) || modes.Contains(SmuOutputModeDescriptor.IPulse))
                set.Add(OpMode.I);

            return set;
        }


        public class OpMode
        {
            static OpMode()
            {
                var set = new DescriptorSet();
                set.Add(I = new Descriptor(SmuOutputModeDescriptor.I.Name));
                set.Add(V = new Descriptor(SmuOutputModeDescriptor.V.Name));
                Set = set;
            }

            public static readonly Descriptor I;
            public static readonly Descriptor V;
            public static readonly DescriptorSet Set;

            /// <summary>
            /// Matches by ToString against each entry of Set in turn and returns null when nothing
            /// matches.
            /// </summary>
            public static IDescriptor FindInSet(string value)
            {
                for (var i = 0; i < Set.Count; i++)
                    if (Set[i].ToString() == value)
                        return Set[i];

                return null;
            }
        }

        /// <summary>
        /// Starting values given to a new instance: 0.0 for the voltage source with 100e-6
        /// compliance, and 1e-6 for the current source with 1e-3 compliance.
        /// </summary>
        public class Default
        {
            public static readonly Descriptor Mode = OpMode.V;
            public static readonly IQualifiedDouble VSource = new QualifiedDouble(0.0);
            public static readonly IQualifiedDouble ICompliance = new QualifiedDouble(100e-6);
            public static readonly IQualifiedDouble ISource = new QualifiedDouble(1e-6);
            public static readonly IQualifiedDouble VCompliance = new QualifiedDouble(1e-3);
        }

        #endregion
    }

    #endregion
}
