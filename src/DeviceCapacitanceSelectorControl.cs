/*
 * Controls an external capacitance selector reached through the mainframe's digital I/O port, and
 * keeps its settings across sessions. DeviceCapacitanceSelectorControl wraps a configurator
 * restored from a preset. SetUp switches the port into CMA control mode and tracks a NotDetected,
 * Connected or Disconnected state. That state gates Active, Status, diagnosis, correction and
 * default-path handling, and every change raises ActiveChanged. DeviceCapacitanceSelectorPreset
 * and its private-preset wrapper carry the saved settings. The static preset manager lazily
 * creates one shared control on the global context, recalls the saved preset, rewrites it for some
 * mainframe models, restores it into the control and saves it back on Sync and Terminate.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Agilent.B1500.Library;
using LPrim = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Kerrs = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ErrorCode;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using ACmd = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using AFn = Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using LPrimSvcIf = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using SPrimSvcIf = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using LFnSvcIf = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using SFn = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SFnSvcIf = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using System.Xml.Serialization;
using GPrimSvcIf = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Guid = System.Runtime.InteropServices.GuidAttribute;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The operable flag starts false, so SetUp and Diagnose return at once until Operable is set
    /// or Sync is called.
    /// </summary>
    public class DeviceCapacitanceSelectorControl : LPrim.Setup, SFn.IExternalResourceControl,
        LFnSvcIf.IDeviceCapacitanceSelectorControl, SFnSvcIf.IExternalResourceControl
    {
		/// <summary>
		/// The default preset has auto-detection off and new, default CMA and calibration
		/// configurations.
		/// </summary>
		public DeviceCapacitanceSelectorControl(LPrim.ISetupContext context) : this(context, new DeviceCapacitanceSelectorPreset())
        {
        }

        public DeviceCapacitanceSelectorControl(LPrim.ISetupContext context, DeviceCapacitanceSelectorPreset preset) : base(context)
        {
            Throw.ForNull(preset);

            this.autoDetectionEnabled = preset.AutoDetectionEnabled;
            configurator = new LPrim.DeviceCapacitanceSelector(context);
            configurator.Cma.Restore(preset.Cma);
            configurator.Calibration.Restore(preset.Calibration);
            // The calibration wrapper is built on the same configurator object, so it works on the
            // settings restored just above.
            calibration = new DeviceCapacitanceSelectorCalibration(context, configurator);
            communicationErrorOccurred = new AutoResetEvent(false);
            state = State.NotDetected;

            // Empty handlers let the private events be raised below without null checks.
            activeChanged = (sender, args) => { };
            commandIssuing = (sender, args) => { };
            commandIssued = (sender, args) => { };
            // Each PortControl.Idled, including the ones from Idle() after Apply and Diagnose,
            // re-applies the default path, but only while Connected.
            PortControl.Idled += SetDefaultPath;
        }

        /// <summary>
        /// The explicit interface events only forward subscriptions to the private backing events
        /// declared at the end of the class.
        /// </summary>
        event EventHandler SFn.IExternalResourceControl.ActiveChanged
        {
            add { activeChanged += value; }
            remove { activeChanged -= value; }
        }

        event EventHandler SFn.IExternalResourceControl.CommandIssuing
        {
            add { commandIssuing += value; }
            remove { commandIssuing -= value; }
        }

        event EventHandler SFn.IExternalResourceControl.CommandIssued
        {
            add { commandIssued += value; }
            remove { commandIssued -= value; }
        }

        #region IDeviceCapacitanceSelectorControl

        LPrimSvcIf.IDeviceCapacitanceSelector LFnSvcIf.IDeviceCapacitanceSelectorControl.Configurator
        {
            get { return configurator; }
        }

        LFnSvcIf.IDeviceCapacitanceSelectorCalibration LFnSvcIf.IDeviceCapacitanceSelectorControl.Calibration
        {
            get { return calibration; }
        }

        /// <summary>
        /// This explicit implementation and the public AutoDetectionEnabled property read and write
        /// the same field.
        /// </summary>
        bool LFnSvcIf.IDeviceCapacitanceSelectorControl.AutoDetectionEnabled
        {
            [DebuggerStepThrough]
            get
            {
                return this.autoDetectionEnabled;
            }

            [DebuggerStepThrough]
            set
            {
                this.autoDetectionEnabled = value;
            }
        }

        public bool AutoDetectionEnabled
        {
            [DebuggerStepThrough]
            get
            {
                return this.autoDetectionEnabled;
            }

            [DebuggerStepThrough]
            set
            {
                this.autoDetectionEnabled = value;
            }
        }

        /// <summary>
        /// Terminate and Reset clear this flag and Sync sets it; SetUp and Diagnose do nothing
        /// while it is false.
        /// </summary>
        public bool Operable
        {
            [DebuggerStepThrough]
            get
            {
                return this.operable;
            }

            [DebuggerStepThrough]
            set
            {
                this.operable = value;
            }
        }

        string LFnSvcIf.IDeviceCapacitanceSelectorControl.Status
        {
            [DebuggerStepThrough]
            get
            {
                switch (state)
                {
                    case State.NotDetected:
                        return "Not Detected";

                    case State.Connected:
                        return "Communication Established";

                    case State.Disconnected:
                        return "Communication Lost";

                    default:
                        return "Unknown";
                }
            }
        }

        #endregion

        bool SFn.IExternalResourceControl.Active
        {
            [DebuggerStepThrough]
            get
            {
                return state == State.Connected;
            }
        }

        System.Threading.AutoResetEvent SFnSvcIf.IExternalResourceControl.CommunicationErrorOccurred
        {
            [DebuggerStepThrough]
            get
            {
                return communicationErrorOccurred;
            }
        }

        bool LFnSvcIf.IDeviceCapacitanceSelectorControl.Diagnosable
        {
            [DebuggerStepThrough]
            get
            {
                return TestDiagnosable();
            }
        }

        void LFnSvcIf.IDeviceCapacitanceSelectorControl.Diagnose(LFnSvcIf.DeviceCapacitanceSelectorDiagnosis diagnosis)
        {
            // SetUp and Diagnose run under the CUIO lock, and Idle() follows each so that Idled
            // subscribers such as SetDefaultPath run afterwards.
            ExecWithCuioLockContext(Diagnose);
            Idle();
        }

        void LFnSvcIf.IDeviceCapacitanceSelectorControl.Apply()
        {
            ExecWithCuioLockContext(SetUp);
            Idle();
        }

        /// <summary>
        /// Returns 0 on success, -1 when not Connected, -2 when calibration has not been applied,
        /// and -3 when the correction call reports failure.
        /// </summary>
        int LFnSvcIf.IDeviceCapacitanceSelectorControl.ApplyCorrection()
        {
            // The lock is held across the state and calibration checks and the correction;
            // contextLockTimeout allows up to 30 seconds to obtain it.
            using (this.Context.Cuio.LockContext(contextLockTimeout))
            {
                if (this.state != State.Connected)
                {
                    return -1;
                }

                if (!configurator.Calibration.Applied)
                {
                    return -2;
                }

                if (!configurator.Calibration.ApplyCorrection(configurator.Cma.MfCmuChannel, 0.0))
                {
                    return -3;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns a delay in seconds: 0.0 when not Connected or when Cmhl is zero, otherwise 0.5
        /// for the two listed Acgs values and 0.05 for any other.
        /// </summary>
        double LFnSvcIf.IDeviceCapacitanceSelectorControl.GetBiasDelay()
        {
            if (state != State.Connected)
            {
                return 0.0;
            }

            Context.Cuio.Write(new ACmd.ErcmaioQ());
            var response = ACmd.ErcmaioQR.Parse(Context.Cuio.ReadAsString());

            if (response.Cmhl != 0)
            {
                if (response.Acgs == 909 || response.Acgs == 200)
                {
                    return TimeSpan.FromMilliseconds(500.0).TotalSeconds;
                }

                return TimeSpan.FromMilliseconds(50.0).TotalSeconds;
            }

            return 0.0;
        }

        public void SetDefaultPathEnabled(bool enabled)
        {
            configurator.Cma.SetDefaultPathEnabled(enabled);
        }

        public void SetDefaultPath(object sender, EventArgs e)
        {
            if (state != State.Connected)
            {
                return;
            }

            configurator.Cma.SetDefaultPath();
        }

        /// <summary>
        /// The digital-I/O test comes first, so if a mode passes both tests the stored flag
        /// decides. Only the CMA-control case forces true. Offline, the mode is 0.
        /// </summary>
        public bool TestAutoDetection()
        {
            int mode = QueryDigitalIOControlMode();

            if ((ACmd.DigitalPortMode.DigitalIO.Test(mode)))
            {
                return autoDetectionEnabled;
            }

            if ((ACmd.DigitalPortMode.CmaControl.Test(mode)))
            {
                return true;
            }

            return autoDetectionEnabled;
        }

        /// <summary>
        /// With Cma enabled, SetUp puts the port into CMA control, sets up the configurator and
        /// marks Connected. Otherwise it tears down, marks NotDetected and turns CMA control off.
        /// </summary>
        public override void SetUp()
        {
            if (!operable)
            {
                return;
            }

            // Raised only after the operable check, so it is always paired with the CommandIssued
            // raised in the finally block.
            commandIssuing(this, EventArgs.Empty);

            try
            {
                try
                {
                    if (IsDigitalIOControlModeEnabled())
                    {
                        SetDigitalIOControlMode(ACmd.DigitalPortMode.CmaControl, ACmd.Switch.On);
                        // Offline-operation errors are ignored here; any other error reported by
                        // ThrowOnError stops the setup before the state becomes Connected.
                        ThrowOnOnlineError();

                        configurator.SetUp();
                        Update(State.Connected);
                    }
                    else
                    {
                        // Teardown and the NotDetected update happen before the port mode is
                        // switched off, so the state is already reset if that write or the error
                        // check throws.
                        configurator.TearDown();
                        Update(State.NotDetected);

                        SetDigitalIOControlMode(ACmd.DigitalPortMode.CmaControl, ACmd.Switch.Off);
                        ThrowOnOnlineError();
                    }
                }
                catch (GPrimSvcIf.InvalidResourceDescriptorException)
                {
                    // Both handlers tear down, switch CMA control off and mark NotDetected before
                    // rethrowing, so a failed setup never leaves the state Connected.
                    NotDetected();
                    throw;
                }
                catch (SPrimSvcIf.SetupException)
                {
                    NotDetected();
                    throw;
                }

                // Reached only when no exception escaped above; it lets the configurator report
                // its own failure after a completed setup.
                configurator.ThrowOperableException();
            }
            finally
            {
                commandIssued(this, EventArgs.Empty);
            }
        }

        void SFn.IExternalResourceControl.AbortCommunication()
        {
            Disconnect();
        }

        /// <summary>
        /// Rethrowing the argument dispatches on its runtime type. Selector communication errors
        /// and mainframe resets disconnect. Any other communication exception is swallowed and
        /// leaves the state unchanged.
        /// </summary>
        void SFn.IExternalResourceControl.AbortCommunication(SPrimSvcIf.ExternalResourceCommunicationException e)
        {
            try
            {
                throw e;
            }
            catch (DeviceCapacitanceSelectorCommunicationException)
            {
                Disconnect();
            }
            catch (MainFrameResetException)
            {
                Disconnect();
            }
            catch (SPrimSvcIf.ExternalResourceCommunicationException)
            {
            }
        }

        /// <summary>
        /// Snapshots the current flag and the configurator's CMA and calibration settings into a
        /// new preset that UpdatePreset stores before saving.
        /// </summary>
        public DeviceCapacitanceSelectorPreset Preserve()
        {
            return new DeviceCapacitanceSelectorPreset(autoDetectionEnabled, configurator.Cma.Preserve(), configurator.Calibration.Preserve());
        }

        /// <summary>
        /// Changes only stored settings. State and operable are untouched, and the hardware follows
        /// on the next SetUp.
        /// </summary>
        public void Restore(DeviceCapacitanceSelectorPreset preset)
        {
            Throw.ForNull(preset);

            autoDetectionEnabled = preset.AutoDetectionEnabled;
            configurator.Cma.Restore(preset.Cma);
            configurator.Calibration.Restore(preset.Calibration);
        }

        public void Terminate()
        {
            operable = false;
        }

        public void Sync()
        {
            operable = true;
        }

        public void Reset()
        {
            operable = false;
        }

        /// <summary>
        /// The assignment sits in try/finally so ActiveChanged fires on every call, even when the
        /// new state equals the old one.
        /// </summary>
        private State Update(State state)
        {
            try
            {
                return this.state = state;
            }
            finally
            {
                activeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Offline-operation errors are swallowed so setup and diagnosis can run under emulation.
        /// All other errors propagate.
        /// </summary>
        private void ThrowOnOnlineError()
        {
            try
            {
                ThrowOnError();
            }
            catch (SPrimSvcIf.OfflineOperationException) // for emulation
            {
            }
        }

        private void SetDigitalIOControlMode(ACmd.DigitalPortMode mode, ACmd.Switch option)
        {
            try
            {
                Context.Cuio.Write(new ACmd.Ermod(mode, option));
            }
            catch (SPrimSvcIf.OfflineOperationException) // for emulation
            {
            }
        }

        private int QueryDigitalIOControlMode()
        {
            try
            {
                // The read buffer is cleared first, so the response parsed below belongs to this
                // query.
                Context.Cuio.ClearBuffer();
                Context.Cuio.Write(new ACmd.ErmodQ());
                return ACmd.ErmodQR.Parse(Context.Cuio.ReadAsString()).Mode;
            }
            catch (SPrimSvcIf.OfflineOperationException) // for emulation
            {
                return 0;
            }
        }

        private bool IsDigitalIOControlModeEnabled()
        {
            return configurator.Cma.Enabled;
        }

        /// <summary>
        /// Unlike NotDetected(), this leaves the port mode as it is, marks Disconnected and signals
        /// CommunicationErrorOccurred. Because that is an AutoResetEvent, each Set releases one
        /// waiter.
        /// </summary>
        private void Disconnect()
        {
            configurator.TearDown();
            Update(State.Disconnected);
            communicationErrorOccurred.Set();
        }

        /// <summary>
        /// Used on setup failures: after teardown, CMA control is switched off before the state
        /// becomes NotDetected.
        /// </summary>
        private void NotDetected()
        {
            configurator.TearDown();
            SetDigitalIOControlMode(ACmd.DigitalPortMode.CmaControl, ACmd.Switch.Off);
            Update(State.NotDetected);
        }

        private void Idle()
        {
            PortControl control = new PortControl(Context);
            control.Idle();
        }

        /// <summary>
        /// Diagnosis needs Connected, CMA enabled, and non-empty names for both the HV SMU and the
        /// SMU assignment.
        /// </summary>
        private bool TestDiagnosable()
        {
            State state = this.state;
            if (state != State.Connected)
            {
                return false;
            }

            ICmaConfigurator cma = configurator.Cma;
            return cma.Enabled
                && cma.HvSmu.Name.Length > 0
                && cma.Smu.Name.Length > 0;
        }

        private void Diagnose()
        {
            ACmd.ErcmadiagQ cmd = new ACmd.ErcmadiagQ();

            if (!operable)
            {
                return;
            }

            commandIssuing(this, EventArgs.Empty);

            try
            {
                Context.Cuio.ClearError();
                // The query may take up to five minutes (300000 ms). The error queue is cleared
                // first, so the check that follows concerns this command. The parsed result is not
                // kept.
                ACmd.ErcmadiagQR.Parse(Context.Cuio.QueryAsString(cmd, (int)TimeSpan.FromMinutes(5).TotalMilliseconds));
                ThrowOnOnlineError();
            }
            finally
            {
                commandIssued(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// NotDetected is 0, the default value for the field.
        /// </summary>
        enum State
        {
            NotDetected = 0,
            Connected,
            Disconnected,
        }

        private bool operable;
        private bool autoDetectionEnabled;
        private LPrim.DeviceCapacitanceSelector configurator;
        private DeviceCapacitanceSelectorCalibration calibration;
        private AutoResetEvent communicationErrorOccurred;
        private State state;

        private event EventHandler activeChanged;
        private event EventHandler commandIssuing;
        private event EventHandler commandIssued;

        /// <summary>
        /// Timeout for obtaining the CUIO lock in ApplyCorrection.
        /// </summary>
        private static readonly TimeSpan contextLockTimeout = TimeSpan.FromSeconds(30);
    }

    /// <summary>
    /// Plain settings holder. Null CMA or calibration arguments and property values are replaced
    /// with new default configurations, so Cma and Calibration never return null.
    /// </summary>
    public class DeviceCapacitanceSelectorPreset
    {
        public DeviceCapacitanceSelectorPreset()
            : this(false, null, null)
        {
        }

        public DeviceCapacitanceSelectorPreset(bool autoDetectionEnabled,
            LPrim.CmaConfiguration cma, LPrim.CmaCalibrationConfiguration calibration)
        {
            this.autoDetectionEnabled = autoDetectionEnabled;
            this.cma = cma == null ? new LPrim.CmaConfiguration() : cma;
            this.calibration = calibration == null ? new LPrim.CmaCalibrationConfiguration() : calibration;
        }

        public bool AutoDetectionEnabled
        {
            [DebuggerStepThrough]
            get
            {
                return autoDetectionEnabled;
            }

            [DebuggerStepThrough]
            set
            {
                autoDetectionEnabled = value;
            }
        }

        public LPrim.CmaConfiguration Cma
        {
            [DebuggerStepThrough]
            get
            {
                return cma;
            }

            [DebuggerStepThrough]
            set
            {
                cma = value == null ? new LPrim.CmaConfiguration() : value;
            }
        }

        public LPrim.CmaCalibrationConfiguration Calibration
        {
            [DebuggerStepThrough]
            get
            {
                return calibration;
            }

            [DebuggerStepThrough]
            set
            {
                calibration = value == null ? new LPrim.CmaCalibrationConfiguration() : value;
            }
        }

        private bool autoDetectionEnabled;
        private LPrim.CmaConfiguration cma;
        private LPrim.CmaCalibrationConfiguration calibration;
    }

    /// <summary>
    /// Persistable wrapper. The GUID, XML root and FunctionModule attributes identify it as a
    /// private-profile module, which RecallPreset loads and Save writes.
    /// </summary>
    [Guid("FB7D2D18-C0D2-4158-983F-BC87DF01E1E6")]
    [XmlRoot("DeviceCapacitanceSelectorPrivatePreset", Namespace="Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Agilent.B1500.Library.ServiceInterface.PrivateProfile), ModificationControl=false)]
    public class DeviceCapacitanceSelectorPrivatePreset : FunctionModule
    {
        public DeviceCapacitanceSelectorPrivatePreset()
        {
            preset = new DeviceCapacitanceSelectorPreset();
        }

        public DeviceCapacitanceSelectorPreset Preset
        {
            [DebuggerStepThrough]
            get
            {
				return preset;
            }

            [DebuggerStepThrough]
			set
			{
				// A null value becomes a fresh default preset, so Preset is never null.
				preset = value == null ? new DeviceCapacitanceSelectorPreset() : value;
			}
        }

        private DeviceCapacitanceSelectorPreset preset;
    }

    /// <summary>
    /// Both static fields start null. The control is created on first use of Control or PresetDcs,
    /// and the preset is first loaded by Sync or PresetDcs.
    /// </summary>
    public static class DeviceCapacitanceSelectorPresetManager
    {
        static DeviceCapacitanceSelectorPresetManager()
        {
            preset = null;
            control = null;
        }

        public static DeviceCapacitanceSelectorControl Control
        {
            get
            {
                if (control != null)
                {
                    return control;
                }

                return control = CreateControl();
            }
        }

        /// <summary>
        /// Stores the control's current settings into the loaded preset, saves it and drops it,
        /// then marks the control inoperable. If no preset is loaded, nothing is saved.
        /// </summary>
        public static void Terminate()
        {
            if (preset != null)
            {
                UpdatePreset();
                preset.Save();
                preset = null;
            }

            if (control != null)
            {
                control.Terminate();
            }
        }

        /// <summary>
        /// The first call loads the saved preset, rewritten for the mainframe model. Later calls
        /// save the control's current settings. Both make the control operable.
        /// </summary>
        public static void Sync()
        {
            if (preset == null)
            {
                preset = RecallAndReconstructPreset();
            }
            else
            {
                UpdatePreset();
                preset.Save();
            }

            if (control != null)
            {
                control.Sync();
            }
        }

        /// <summary>
        /// Drops the loaded preset without saving it, so the next Sync or PresetDcs reloads it from
        /// storage.
        /// </summary>
        public static void Reset()
        {
            preset = null;

            if (control != null)
            {
                control.Reset();
            }
        }

        /// <summary>
        /// Offline-operation errors are ignored so that emulated sessions can restore the preset
        /// without hardware.
        /// </summary>
        public static void RestorePreset()
        {
            try
            {
                PresetDcs();
            }
            catch (SPrimSvcIf.OfflineOperationException) // for emulation
            {
            }
        }

        private static void PresetDcs()
        {
            if (preset == null)
            {
                preset = RecallAndReconstructPreset();
            }

            if (control == null)
            {
                control = CreateControl();
            }

            control.Restore(preset.Preset);
            // The control is made operable here, so the SetUp below is not skipped even before any
            // Sync.
            control.Operable = true;

            // When TestAutoDetection is false, the settings are restored but the hardware is not
            // set up.
            if (!control.TestAutoDetection())
            {
                return;
            }

            LPrim.Setup.GlobalContext.Cuio.ClearError();
            try
            {
                // Not-found and invalid-descriptor failures are swallowed. For an invalid
                // descriptor, SetUp has already reset the state to NotDetected before rethrowing.
                control.SetUp();
            }
            catch (DeviceCapacitanceSelectorNotFoundException)
            {
            }
            catch (GPrimSvcIf.InvalidResourceDescriptorException)
            {
            }
        }

        /// <summary>
        /// Needs both a loaded preset and a created control; otherwise there is nothing to copy.
        /// </summary>
        private static void UpdatePreset()
        {
            if (preset == null || control == null)
            {
                return;
            }

            preset.Preset = control.Preserve();
        }

        private static DeviceCapacitanceSelectorPrivatePreset RecallAndReconstructPreset()
        {
            return ReconstructPreset(RecallPreset());
        }

        private static DeviceCapacitanceSelectorPrivatePreset RecallPreset()
        {
            try
            {
                // A missing module falls back to a new default preset, with auto-detection off and
                // default configurations.
                return (DeviceCapacitanceSelectorPrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(DeviceCapacitanceSelectorPrivatePreset));
            }
            catch (Agilent.B1500.Library.ServiceInterface.ModuleNotFoundException)
            {
                return new DeviceCapacitanceSelectorPrivatePreset();
            }
        }

        private static DeviceCapacitanceSelectorControl CreateControl()
        {
            return new DeviceCapacitanceSelectorControl(LPrim.Setup.GlobalContext);
        }

        /// <summary>
        /// Mutates and returns the same instance. Only the four listed mainframe models are
        /// rewritten; every other model gets the preset back unchanged.
        /// </summary>
        public static DeviceCapacitanceSelectorPrivatePreset ReconstructPreset(DeviceCapacitanceSelectorPrivatePreset preset)
        {
            switch (LPrim.Setup.GlobalContext.Configuration.MainFrame.Model)
            {
                case "B1506A":
                case "B1506X":
                case "B1507A":
                case "B1507X":
                    ReconstructB1506APreset(LPrim.Setup.GlobalContext.Configuration, preset);
                    break;
            }

            return preset;
        }

        /// <summary>
        /// Forces auto-detection and CMA on, then assigns the first CMU, HV SMU and MP SMU found in
        /// the map. Roles with no matching unit keep their saved value.
        /// </summary>
        public static void ReconstructB1506APreset(LPrim.UnitConfiguration config, DeviceCapacitanceSelectorPrivatePreset preset)
        {
            preset.Preset.AutoDetectionEnabled = true;
            preset.Preset.Cma.Enabled = true;
            CmuDescriptorSet cmus = config.Map.GetCmuDescriptors();

            // On this hardware the CMU assignment is cleared rather than taken from the map.
            if (config.IsAgB1506A_Hx0() /* hardware limitation */)
            {
                preset.Preset.Cma.MfCmu = null; // unallocate
            }
            else if (cmus.Count > 0)
            {
                preset.Preset.Cma.MfCmu = cmus[0];
            }

            SmuDescriptorSet smus = config.Map.GetSmuDescriptors<HvSmuQualifier>();
            if (smus.Count > 0)
            {
                preset.Preset.Cma.HvSmu = smus[0];
            }

            smus = config.Map.GetSmuDescriptors<MpSmuQualifier>();
            if (smus.Count > 0)
            {
                preset.Preset.Cma.Smu = smus[0];
            }
        }

        private static DeviceCapacitanceSelectorControl control;
        private static DeviceCapacitanceSelectorPrivatePreset preset;
    }
}
