namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    using System;
    using System.Xml.Serialization;

    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
    using Agilent.B1500.InterOpModels;
    using CorrTraits = TalroBex.Intrinsics.CorrTraits;

    /// <summary>
    /// Represents correction models for SMCU.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The subclasses of this class are serializable.
    /// The <see cref="Primary"/> and 
    /// <see cref="Secondary"/> properties are
    /// serializable.
    /// </para>
    /// </remarks>
    [XmlRootAttribute("TwoElementsModel", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public abstract class TwoElementsModel : AutoMarshalByRefObject, ITwoElementsModel, ICloneable {
        private double primary;
        private double secondary;

        /// <summary>
        /// The minimum value of the primary and the secondary.
        /// </summary>
        public const double MinValue = -1e+20;

        /// <summary>
        /// The maximum value of the primary and the secondary.
        /// </summary>
        public const double MaxValue = 1e+20;

        /// <summary>
        /// Clones this object to an equivalent one.
        /// </summary>
        /// <returns>an equivalnet of this object</returns>
        public abstract TwoElementsModel Clone();

        /// <summary>
        /// Converts the model parameters to the impedance value
        /// by the specified frequency.
        /// </summary>
        /// <param name="frequency">the frequency at which
        /// the impedance is calculated</param>
        /// <returns>the impedance (Ohm)</returns>
        public abstract double ToImpedance(double frequency);

        /// <summary>
        /// Converts the model parameters to the admittance value
        /// by the specified frequency.
        /// </summary>
        /// <param name="frequency">the frequency at which
        /// the admittance is calculated</param>
        /// <returns>the admittance (Siemens)</returns>
        public abstract double ToAdmittance(double frequency);

        /// <summary>
        /// Gets a descriptor of the model.
        /// The name property of the descriptor is used for display
        /// purpose. The comment property of the descriptor should
        /// be empty in order to be appropriately serialized.
        /// </summary>
        /// <returns>a model descriptor</returns>
        protected abstract IDescriptor GetModelType();

        /// <summary>
        /// Gets the model code.
        /// </summary>
        /// <returns>the model code</returns>
        protected abstract CorrTraits.Models GetModelCode();

        /// <summary>
        /// Gets the primary name.
        /// </summary>
        /// <returns>the primary name</returns>
        protected abstract string GetPrimaryName();

        /// <summary>
        /// Gets the primary unit.
        /// </summary>
        /// <returns>the primary unit</returns>
        protected abstract PhysicalUnit GetPrimaryUnit();

        /// <summary>
        /// Gets the secondary name.
        /// </summary>
        /// <returns>the secondary name</returns>
        protected abstract string GetSecondaryName();

        /// <summary>
        /// Gets the secondary unit.
        /// </summary>
        /// <returns>the secondary unit</returns>
        protected abstract PhysicalUnit GetSecondaryUnit();

        /// <summary>
        /// Initializes a new instance of the TwoElementsModel class by
        /// specifying primary and secondary values.
        /// </summary>
        /// <param name="primary">the primary value</param>
        /// <param name="secondary">the secondary value</param>
        protected TwoElementsModel(double primary, double secondary) {
            // Both values are clipped on construction, so an instance built this way starts within
            // MinValue..MaxValue.
            this.primary = Clip(primary);
            this.secondary = Clip(secondary);
        }

        /// <summary>
        /// Initializes a new instance of the TwoElementsModel class by
        /// specifying another TwoElementsModel to copy.
        /// </summary>
        /// <param name="x">the TwoElementsModel to copy</param>
        protected TwoElementsModel(TwoElementsModel x) {
            // Copies the fields directly without clipping; the source's values are taken as they
            // stand.
            primary = x.primary;
            secondary = x.secondary;
        }

        #region ITwoElementsModel Members

        /// <summary>
        /// See ITwoElementsModel.ModelType.
        /// </summary>
        [XmlIgnore]
        public IDescriptor ModelType {
            get { return GetModelType(); }
        }

        /// <summary>
        /// See ITwoElementsModel.ModelCode.
        /// </summary>
        [XmlIgnore]
        public CorrTraits.Models ModelCode {
            get { return GetModelCode(); }
        }

        /// <summary>
        /// See ITwoElementsModel.PrimaryName.
        /// </summary>
        [XmlIgnore]
        public string PrimaryName {
            get { return GetPrimaryName(); }
        }

        [XmlIgnore]
        IQualifiedDouble ITwoElementsModel.Primary {
            get { return new FullScaleQualifiedDouble(primary); }
            // The interface setter skips Clip, so a value outside MinValue..MaxValue is stored as
            // given; a null value stores 0.
            set { primary = (value == null) ? 0 : value.Value; }
        }

        [XmlIgnore]
        IQualifiedDouble ITwoElementsModel.MinPrimary {
            get { return new FullScaleQualifiedDouble(MinValue); }
        }

        [XmlIgnore]
        IQualifiedDouble ITwoElementsModel.MaxPrimary {
            get { return new FullScaleQualifiedDouble(MaxValue); }
        }

        /// <summary>
        /// See ITwoElementsModel.Primary.
        /// </summary>
        public double Primary {
            get { return primary; }
            // Every set through this property is clipped, including values written by
            // XmlSerializer, which uses this public property.
            set { primary = Clip(value); }
        }

        /// <summary>
        /// See ITwoElementsModel.PrimaryUnit.
        /// </summary>
        [XmlIgnore]
        public PhysicalUnit PrimaryUnit {
            get { return GetPrimaryUnit(); }
        }

        /// <summary>
        /// See ITwoElementsModel.SecondaryName.
        /// </summary>
        [XmlIgnore]
        public string SecondaryName {
            get { return GetSecondaryName(); }
        }

        [XmlIgnore]
        IQualifiedDouble ITwoElementsModel.Secondary {
            get { return new FullScaleQualifiedDouble(secondary); }
            // The interface setter skips Clip, so a value outside MinValue..MaxValue is stored as
            // given; a null value stores 0.
            set { secondary = (value == null) ? 0 : value.Value; }
        }

        [XmlIgnore]
        IQualifiedDouble ITwoElementsModel.MinSecondary {
            get { return new FullScaleQualifiedDouble(MinValue); }
        }

        [XmlIgnore]
        IQualifiedDouble ITwoElementsModel.MaxSecondary {
            get { return new FullScaleQualifiedDouble(MaxValue); }
        }

        /// <summary>
        /// See ITwoElementsModel.Secondary.
        /// </summary>
        public double Secondary {
            get { return secondary; }
            set { secondary = Clip(value); }
        }

        /// <summary>
        /// See ITwoElementsModel.SecondaryUnit.
        /// </summary>
        [XmlIgnore]
        public PhysicalUnit SecondaryUnit {
            get { return GetSecondaryUnit(); }
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone() {
            return Clone();
        }

        #endregion

        /// <summary>
        /// Returns the specified value within a certain range.
        /// Specifically, under:MinValue, over:MaxValue, 
        /// Infinity:MaxValue, -Infinity:MinValue.
        /// </summary>
        /// <param name="value">the value to be limited within a range</param>
        protected static double Clip(double value) {
            // NaN passes through unchanged, because Math.Max and Math.Min return NaN when either
            // argument is NaN. Infinity becomes MaxValue and -Infinity becomes MinValue; for
            // example 5e+20 becomes 1e+20.
            return Math.Min(Math.Max(MinValue, value), MaxValue);
        }
    }

    /// <summary>
    /// Represents correction models for SMCU.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The subclasses of this class are serializable.
    /// The Primary and Secondary properties are
    /// serializable.
    /// </para>
    /// </remarks>
    [XmlRootAttribute("RXModel", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class RXModel : TwoElementsModel {
        /// <summary>
        /// Initializes a new instance of the RXModel class.
        /// </summary>
        public RXModel()
            : this(0, 0) {
        }

        /// <summary>
        /// Initializes a new instance of the RXModel class
        /// with the specified parameters.
        /// </summary>
        /// <param name="primary">the resistance value [Ohm]</param>
        /// <param name="secondary">the reactance value [Ohm]</param>
        public RXModel(double primary, double secondary)
            : base(primary, secondary) {
        }

        /// <summary>
        /// Initializes a new instance of the RXModel class
        /// with the specified RXModel.
        /// </summary>
        /// <param name="x">the RXModel to copy</param>
        protected RXModel(RXModel x)
            : base(x) {
        }

        /// <summary>
        /// See TwoElementsModel.Clone.
        /// </summary>
        public override TwoElementsModel Clone() {
            return new RXModel(this);
        }

        /// <summary>
        /// See TwoElementsModel.ToImpedance.
        /// </summary>
        public override double ToImpedance(double frequency) {
            // Frequency does not enter: R and X are both in ohms, so the magnitude is sqrt(R² +
            // X²). For example, 3 and 4 give 5.
            return Math.Sqrt(Primary * Primary + Secondary * Secondary);
        }

        /// <summary>
        /// See TwoElementsModel.ToAdmittance.
        /// </summary>
        public override double ToAdmittance(double frequency) {
            // When both values are 0 the impedance is 0, and 1 / 0 gives positive infinity rather
            // than throwing.
            return 1 / ToImpedance(frequency);
        }

        /// <summary>
        /// See TwoElementsModel.GetModelType.
        /// </summary>
        protected override IDescriptor GetModelType() {
            return new Descriptor(@"R-X", @"Resistance and reactance.");
        }

        /// <summary>
        /// See TwoElementsModel.GetModelCode.
        /// </summary>
        protected override CorrTraits.Models GetModelCode() {
            return CorrTraits.Models.ResistanceAndReactance;
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryName.
        /// </summary>
        protected override string GetPrimaryName() {
            return @"Resistance";
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryUnit.
        /// </summary>
        protected override PhysicalUnit GetPrimaryUnit() {
            return PhysicalUnit.Impedance;
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryName.
        /// </summary>
        protected override string GetSecondaryName() {
            return @"Reactance";
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryUnit.
        /// </summary>
        protected override PhysicalUnit GetSecondaryUnit() {
            return PhysicalUnit.Impedance;
        }
    }

    /// <summary>
    /// Represents correction models for SMCU.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The subclasses of this class are serializable.
    /// The Primary and Secondary properties are
    /// serializable.
    /// </para>
    /// </remarks>
    [XmlRootAttribute("GBModel", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class GBModel : TwoElementsModel {
        /// <summary>
        /// Initializes a new instance of the GBModel class.
        /// </summary>
        public GBModel()
            : this(0, 0) {
        }

        /// <summary>
        /// Initializes a new instance of the GBModel class
        /// with the specified parameters.
        /// </summary>
        /// <param name="primary">the conductance value [Siemens]</param>
        /// <param name="secondary">the susceptance value [Siemens]</param>
        public GBModel(double primary, double secondary)
            : base(primary, secondary) {
        }

        /// <summary>
        /// Initializes a new instance of the GBModel class
        /// with the specified GBModel.
        /// </summary>
        /// <param name="x">the GBModel to copy</param>
        protected GBModel(GBModel x)
            : base(x) {
        }

        /// <summary>
        /// See TwoElementsModel.Clone.
        /// </summary>
        public override TwoElementsModel Clone() {
            return new GBModel(this);
        }

        /// <summary>
        /// See TwoElementsModel.ToImpedance.
        /// </summary>
        public override double ToImpedance(double frequency) {
            // When both values are 0 the admittance is 0, and this returns positive infinity.
            return 1 / ToAdmittance(frequency);
        }

        /// <summary>
        /// See TwoElementsModel.ToAdmittance.
        /// </summary>
        public override double ToAdmittance(double frequency) {
            // Frequency does not enter: the magnitude is sqrt(G² + B²).
            return Math.Sqrt(Primary * Primary + Secondary * Secondary);
        }

        /// <summary>
        /// See TwoElementsModel.GetModelType.
        /// </summary>
        protected override IDescriptor GetModelType() {
            return new Descriptor(@"G-B", @"Conductance and susceptance.");
        }

        /// <summary>
        /// See TwoElementsModel.GetModelCode.
        /// </summary>
        protected override CorrTraits.Models GetModelCode() {
            return CorrTraits.Models.ConductanceAndSusceptance;
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryName.
        /// </summary>
        protected override string GetPrimaryName() {
            return @"Conductance";
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryUnit.
        /// </summary>
        protected override PhysicalUnit GetPrimaryUnit() {
            return PhysicalUnit.Admittance;
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryName.
        /// </summary>
        protected override string GetSecondaryName() {
            return @"Susceptance";
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryUnit.
        /// </summary>
        protected override PhysicalUnit GetSecondaryUnit() {
            return PhysicalUnit.Admittance;
        }
    }

    /// <summary>
    /// Represents correction models for SMCU.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The subclasses of this class are serializable.
    /// The Primary and Secondary properties are
    /// serializable.
    /// </para>
    /// </remarks>
    [XmlRootAttribute("CpGModel", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class CpGModel : TwoElementsModel {
        /// <summary>
        /// Initializes a new instance of the CpGModel class.
        /// </summary>
        public CpGModel()
            : this(1e-10, 0) {
        }

        /// <summary>
        /// Initializes a new instance of the CpGModel class
        /// with the specified parameters.
        /// </summary>
        /// <param name="primary">the capacitance in parallel [farad]</param>
        /// <param name="secondary">the conductance in parallel [Siemens]</param>
        public CpGModel(double primary, double secondary)
            : base(primary, secondary) {
        }

        /// <summary>
        /// Initializes a new instance of the CpGModel class
        /// with the specified CpGModel.
        /// </summary>
        /// <param name="x">the CpGModel to copy</param>
        protected CpGModel(CpGModel x)
            : base(x) {
        }

        /// <summary>
        /// See TwoElementsModel.Clone.
        /// </summary>
        public override TwoElementsModel Clone() {
            return new CpGModel(this);
        }

        /// <summary>
        /// See TwoElementsModel.ToImpedance.
        /// </summary>
        public override double ToImpedance(double frequency) {
            // At zero frequency with zero conductance the admittance is 0, and this returns
            // positive infinity.
            return 1 / ToAdmittance(frequency);
        }

        /// <summary>
        /// See TwoElementsModel.ToAdmittance.
        /// </summary>
        public override double ToAdmittance(double frequency) {
            // Frequency multiplies the capacitance as given with no 2π factor. For example, Cp =
            // 1e-10, f = 1e+6, G = 0 gives 1e-4.
            return Math.Sqrt(Primary * frequency * Primary * frequency + Secondary * Secondary);
        }

        /// <summary>
        /// See TwoElementsModel.GetModelType.
        /// </summary>
        protected override IDescriptor GetModelType() {
            return new Descriptor(@"Cp-G", @"Capacitance and conductance in parallel.");
        }

        /// <summary>
        /// See TwoElementsModel.GetModelCode.
        /// </summary>
        protected override CorrTraits.Models GetModelCode() {
            return CorrTraits.Models.CapacitanceAndConductanceInParallel;
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryName.
        /// </summary>
        protected override string GetPrimaryName() {
            return @"Parallel Capacitance";
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryUnit.
        /// </summary>
        protected override PhysicalUnit GetPrimaryUnit() {
            return PhysicalUnit.Capacitance;
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryName.
        /// </summary>
        protected override string GetSecondaryName() {
            return @"Conductance";
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryUnit.
        /// </summary>
        protected override PhysicalUnit GetSecondaryUnit() {
            return PhysicalUnit.Admittance;
        }
    }

    /// <summary>
    /// Represents correction models for SMCU.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The subclasses of this class are serializable.
    /// The Primary and Secondary properties are
    /// serializable.
    /// </para>
    /// </remarks>
    [XmlRootAttribute("LsRsModel", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class LsRsModel : TwoElementsModel {
        /// <summary>
        /// Initializes a new instance of the LsRsModel class.
        /// </summary>
        public LsRsModel()
            : this(0, 0) {
        }

        /// <summary>
        /// Initializes a new instance of the LsRsModel class
        /// with the specified parameters.
        /// </summary>
        /// <param name="primary">the inductance in series [henry]</param>
        /// <param name="secondary">the resistance in series [Ohm]</param>
        public LsRsModel(double primary, double secondary)
            : base(primary, secondary) {
        }

        /// <summary>
        /// Initializes a new instance of the LsRsModel class
        /// with the specified LsRsModel.
        /// </summary>
        /// <param name="x">the LsRsModel to copy</param>
        protected LsRsModel(LsRsModel x)
            : base(x) {
        }

        /// <summary>
        /// See TwoElementsModel.Clone.
        /// </summary>
        public override TwoElementsModel Clone() {
            return new LsRsModel(this);
        }

        /// <summary>
        /// See TwoElementsModel.ToImpedance.
        /// </summary>
        public override double ToImpedance(double frequency) {
            // Frequency multiplies the inductance as given with no 2π factor. For example, Ls =
            // 1e-3, f = 1e+3, Rs = 0 gives 1.
            return Math.Sqrt(Primary * frequency * Primary * frequency + Secondary * Secondary);
        }

        /// <summary>
        /// See TwoElementsModel.ToAdmittance.
        /// </summary>
        public override double ToAdmittance(double frequency) {
            // At zero frequency with zero resistance the impedance is 0, and this returns positive
            // infinity.
            return 1 / ToImpedance(frequency);
        }

        /// <summary>
        /// See TwoElementsModel.GetModelType.
        /// </summary>
        protected override IDescriptor GetModelType() {
            return new Descriptor(@"Ls-Rs", @"Inductance and Resistance in series.");
        }

        /// <summary>
        /// See TwoElementsModel.GetModelCode.
        /// </summary>
        protected override CorrTraits.Models GetModelCode() {
            return CorrTraits.Models.InductanceAndResistanceInSeries;
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryName.
        /// </summary>
        protected override string GetPrimaryName() {
            return @"Series Inductance";
        }

        /// <summary>
        /// See TwoElementsModel.GetPrimaryUnit.
        /// </summary>
        protected override PhysicalUnit GetPrimaryUnit() {
            return PhysicalUnit.Inductance;
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryName.
        /// </summary>
        protected override string GetSecondaryName() {
            return @"Series Resistance";
        }

        /// <summary>
        /// See TwoElementsModel.GetSecondaryUnit.
        /// </summary>
        protected override PhysicalUnit GetSecondaryUnit() {
            return PhysicalUnit.Impedance;
        }
    }
}
