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
            return PhysicalUnit.Capacitance;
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
            return @"Capacitance";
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
            return @"Admittance";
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
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    using System;
    using System.Threading;

    using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Functions;
    using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
    using IExternalResourceControl = Agilent.B1500.Instrumentation.Models.Spa.Functions.IExternalResourceControl;
    using IExternalResourceControlService = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IExternalResourceControl;

    public class UhveControl : Setup, IExternalResourceControl, IUhveControl, IExternalResourceControlService {
        private bool operable;
        private bool autoDetectionEnabled;
        private Uhve configurator;
        private AutoResetEvent communicationErrorOccurred;
        private State state;

        public UhveControl(ISetupContext context) : this(context, new UhvePreset()) {}
        /// <summary>
        /// Auto detection and the UHVU configuration come from the preset. The state starts as
        /// NotDetected until SetUp reports a connection.
        /// </summary>
        public UhveControl(ISetupContext context, UhvePreset preset) : base(context) {
            Throw.ForNull(preset);
            this.autoDetectionEnabled = preset.AutoDetectionEnabled;
            configurator = new Uhve(context);
            configurator.Uhvu.Restore(preset.Uhvu);
            // Auto-reset, so each Set from Disconnect releases a single waiting thread.
            communicationErrorOccurred = new AutoResetEvent(false);
            state = State.NotDetected;
        }

        event EventHandler IExternalResourceControl.ActiveChanged { add { activeChanged += value; } remove { activeChanged -= value; } }
        event EventHandler IExternalResourceControl.CommandIssuing { add { commandIssuing += value; } remove { commandIssuing -= value; } }
        event EventHandler IExternalResourceControl.CommandIssued { add { commandIssued += value; } remove { commandIssued -= value; } }

        IUhve IUhveControl.Configurator { get { return configurator; } }
        bool IUhveControl.AutoDetectionEnabled { get { return autoDetectionEnabled; } set { autoDetectionEnabled = value; } }
        public bool AutoDetectionEnabled { get { return autoDetectionEnabled; } set { autoDetectionEnabled = value; } }
        public bool Operable { get { return operable; } set { operable = value; } }
        string IUhveControl.Status { get { switch (state) {
            case State.NotDetected: return $"Not Detected";
            case State.Connected: return $"Communication Established"; case State.Disconnected: return $"Communication Lost"; default: return $"Unknown";  
        } } }
        bool IUhveControl.Diagnosable { get { return TestDiagnosable(); } }
        /// <summary>
        /// Only the Connected state counts as active. NotDetected and Disconnected both report
        /// false.
        /// </summary>
        bool IExternalResourceControl.Active { get { return state == State.Connected; } }
        AutoResetEvent IExternalResourceControlService.CommunicationErrorOccurred { get { return communicationErrorOccurred; } }

        void IUhveControl.Apply() {
            // Runs SetUp under the CUIO lock context, then always returns the ports to idle
            // afterwards.
            ExecWithCuioLockContext(SetUp);
            Idle();
        }

        void IUhveControl.Diagnose(UhveDiagnosis diagnosis) {
            switch (diagnosis) {
            case UhveDiagnosis.HighVoltageDisable: ExecWithCuioLockContext(DiagnoseHighVoltageDisable); break;
            case UhveDiagnosis.HighVoltageEnable: ExecWithCuioLockContext(DiagnoseHighVoltageEnable); break;
            case UhveDiagnosis.InterlockOpen: ExecWithCuioLockContext(DiagnoseInterlockOpen); break;
            case UhveDiagnosis.Output: ExecWithCuioLockContext(DiagnoseOutput); break;
            }
            // Reached even when the diagnosis value matches no case, so the ports are idled either
            // way.
            Idle();
        }

        /// <summary>
        /// The instrument's current digital port mode is checked first. If it is already in UHVE
        /// control mode, detection is reported as enabled whatever the stored flag says. When
        /// offline, the query returns 0 and the stored flag decides.
        /// </summary>
        public bool TestAutoDetection() {
            int currentMode = QueryDigitalIOControlMode();
            if (DigitalPortMode.DigitalIO.Test(currentMode)) return autoDetectionEnabled;
            if (DigitalPortMode.UhveControl.Test(currentMode)) return true;
            return autoDetectionEnabled;
        }

        public override void SetUp() {
            // Does nothing unless Sync has made the control operable. Terminate and Reset turn it
            // off again.
            if (!operable) return;
            // The commandIssuing event is always paired with commandIssued in the finally block,
            // including when an exception is rethrown.
            commandIssuing(this, EventArgs.Empty);
            try {
                if (IsDigitalIOControlModeEnabled()) {
                    SetDigitalIOControlMode(DigitalPortMode.UhveControl, Switch.On);
                    // Errors are checked after the mode switch and before the expander is
                    // configured. Offline errors are swallowed, so setup can proceed without
                    // hardware.
                    ThrowOnOnlineError();
                    configurator.SetUp();
                    // The state changes to Connected only after configurator.SetUp returns without
                    // throwing.
                    Update(State.Connected);
                }
                else { configurator.TearDown();
                    Update(State.NotDetected);
                    SetDigitalIOControlMode(DigitalPortMode.UhveControl, Switch.Off);
                    ThrowOnOnlineError();
                }
            } catch (SetupException) {
                configurator.TearDown();
                SetDigitalIOControlMode(DigitalPortMode.UhveControl, Switch.Off);
                Update(State.NotDetected);
                throw;
            } finally { commandIssued(this, EventArgs.Empty); }
        }

        void IExternalResourceControl.AbortCommunication() {
            Disconnect(); 
        }

        void IExternalResourceControl.AbortCommunication(ExternalResourceCommunicationException e) {
            // The exception is rethrown only so its type can be matched. UHVE communication errors
            // and mainframe resets disconnect. Any other ExternalResourceCommunicationException is
            // ignored and leaves the state unchanged.
            try { throw e; } catch (UhveCommunicationException) { Disconnect(); }
            catch (MainFrameResetException) { Disconnect(); }
            catch (ExternalResourceCommunicationException) { }
        }

        public UhvePreset Preserve() { 
            return new UhvePreset(autoDetectionEnabled, configurator.Uhvu.Preserve());
        }

        public void Restore(UhvePreset preset) {
            Throw.ForNull(preset);
            this.autoDetectionEnabled = preset.AutoDetectionEnabled;
            configurator.Uhvu.Restore(preset.Uhvu);
        }

        public void Terminate() {
            operable = false;
        }

        public void Sync() {
            operable = true;
        }

        public void Reset() {
            operable = false;
        }

        /// <summary>
        /// The events start with empty handlers, so they can be raised without a null check.
        /// </summary>
        event EventHandler activeChanged = (sender, args) => { };
        event EventHandler commandIssuing = (sender, args) => { },
            commandIssued = (sender, args) => { };

        private State Update(State state) {
            // The state is assigned before the event is raised, so handlers that read Active see
            // the new state.
            var ret = this.state = state;
            activeChanged(this, EventArgs.Empty);
            return ret;
        }

        private void ThrowOnOnlineError() {
            // Offline operation is not an error here; any other error from ThrowOnError
            // propagates.
            try { ThrowOnError(); }  catch (OfflineOperationException) { }
        }

        private void SetDigitalIOControlMode(DigitalPortMode mode, Switch option) {
            try { Context.Cuio.Write(new Ermod(mode, option)); }  catch (OfflineOperationException) { }
        }

        private int QueryDigitalIOControlMode() {
            // The buffer is cleared first so that ReadAsString returns the reply to this query,
            // not a stale response.
            try { Context.Cuio.ClearBuffer();
                Context.Cuio.Write(new ErmodQ());
                // Offline, this returns mode 0, which matches neither the DigitalIO nor the
                // UhveControl mode test in TestAutoDetection.
                return ErmodQR.Parse(Context.Cuio.ReadAsString()).Mode;
            } catch (OfflineOperationException) { return 0; }
        }

        private bool IsDigitalIOControlModeEnabled() {
            return configurator.Uhvu.Enabled;
        }

        /// <summary>
        /// Tear down, mark the state as Disconnected and notify listeners, then signal the error
        /// event, in that order.
        /// </summary>
        private void Disconnect() {
            configurator.TearDown();
            Update(State.Disconnected);
            communicationErrorOccurred.Set();
        }

        #region Diagnosis
        private bool TestDiagnosable() {
            // Diagnosis needs an established connection, the UHVU enabled, and both the voltage
            // and current SMU names non-empty.
            if (state != State.Connected) return false;
            var uhvu = configurator.Uhvu;
            return uhvu.Enabled && uhvu.VSmu.Name.Length > 0 && uhvu.ISmu.Name.Length > 0;
        }

        private void DiagnoseHighVoltageDisable() { Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.DcSource, 0, 1)); }
        private void DiagnoseHighVoltageEnable() { Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.DcSource, 1, 1)); }
        private void DiagnoseInterlockOpen() { Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.DcSource, 1, 0)); }
        private void DiagnoseOutput() { 
            Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.Vhv));
            Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.Ihv)); 
            Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.Vadp));
        }

        /// <summary>
        /// Skipped silently when the control is not operable. Errors are cleared before the query,
        /// so ThrowOnOnlineError reports only this query's errors.
        /// </summary>
        private void Diagnose(EruhvdiagQ eruhvdiagQ) { if (!operable) return;
            commandIssuing(this, EventArgs.Empty); 
            try { Context.Cuio.ClearError();
                // This query is given a 20000 ms timeout.
                var r = Context.Cuio.QueryAsString(eruhvdiagQ, (int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                // The reply is parsed only to validate it, and the parse result is discarded.
                EruhvdiagQR.Parse(r); 
                ThrowOnOnlineError();
            } finally { commandIssued(this, EventArgs.Empty); }  
        }
        #endregion

        private void Idle() {
            var c = new PortControl(Context); c.Idle();
        }
        enum State { NotDetected, Connected, Disconnected }
    }

    public class UhvePreset {
        private bool autoDetectionEnabled;
        private UhvuConfiguration uhvu;
        public UhvePreset() : this(false, null) { }
        public UhvePreset(bool autoDetectionEnabled, UhvuConfiguration uhvu) {
            this.autoDetectionEnabled = autoDetectionEnabled;
            // A null configuration is replaced by a new default one, so Uhvu is never null.
            this.uhvu = uhvu == null ? new UhvuConfiguration() : uhvu;
        }
        public bool AutoDetectionEnabled { get { return autoDetectionEnabled; } set { autoDetectionEnabled = value; } }
        /// <summary>
        /// Setting null stores a new default configuration, which keeps Uhvu non-null.
        /// </summary>
        public UhvuConfiguration Uhvu { get { return uhvu; } set { uhvu = value == null ? new UhvuConfiguration() : value; } }
    }
}
