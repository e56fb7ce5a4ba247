/*
 * Drives a high-voltage unit through the mainframe's digital I/O port and reports whether it is
 * connected. SetUp switches the port's UHVE control mode on and configures the unit through the
 * Uhve configurator while its Uhvu configuration is enabled; otherwise it tears the unit down and
 * switches the mode off. Apply and Diagnose run their work inside ExecWithCuioLockContext and then
 * idle the ports. Every state change raises ActiveChanged, and every command run raises
 * CommandIssuing and CommandIssued. The operable flag gates SetUp and diagnosis queries; Sync sets
 * it, and Terminate and Reset clear it. UhvePreset carries the auto-detection flag and Uhvu
 * configuration through Preserve and Restore.
 */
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
        /// <summary>
        /// Starts false, so SetUp and Diagnose do nothing until Sync runs or Operable is set true.
        /// </summary>
        private bool operable;
        private bool autoDetectionEnabled;
        private Uhve configurator;
        /// <summary>
        /// Set by Disconnect and handed out through the service interface; being auto-reset, it
        /// releases one waiting thread per signal.
        /// </summary>
        private AutoResetEvent communicationErrorOccurred;
        private State state;

        public UhveControl(ISetupContext context) : this(context, new UhvePreset()) {}
        /// <summary>
        /// A null preset is rejected by Throw.ForNull; the state starts as NotDetected, so Active
        /// is false until a successful SetUp.
        /// </summary>
        public UhveControl(ISetupContext context, UhvePreset preset) : base(context) {
            Throw.ForNull(preset);
            this.autoDetectionEnabled = preset.AutoDetectionEnabled;
            configurator = new Uhve(context);
            configurator.Uhvu.Restore(preset.Uhvu);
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
        bool IExternalResourceControl.Active { get { return state == State.Connected; } }
        AutoResetEvent IExternalResourceControlService.CommunicationErrorOccurred { get { return communicationErrorOccurred; } }

        /// <summary>
        /// Idle is reached only when SetUp returns normally; a rethrown SetupException skips it.
        /// </summary>
        void IUhveControl.Apply() {
            ExecWithCuioLockContext(SetUp);
            Idle();
        }

        /// <summary>
        /// A diagnosis value matching no case runs no query, but the ports are still idled.
        /// </summary>
        void IUhveControl.Diagnose(UhveDiagnosis diagnosis) {
            switch (diagnosis) {
            case UhveDiagnosis.HighVoltageDisable: ExecWithCuioLockContext(DiagnoseHighVoltageDisable); break;
            case UhveDiagnosis.HighVoltageEnable: ExecWithCuioLockContext(DiagnoseHighVoltageEnable); break;
            case UhveDiagnosis.InterlockOpen: ExecWithCuioLockContext(DiagnoseInterlockOpen); break;
            case UhveDiagnosis.Output: ExecWithCuioLockContext(DiagnoseOutput); break;
            }
            Idle();
        }

        /// <summary>
        /// When offline, the query yields 0, and the result falls back to the stored flag unless
        /// mode 0 passes one of the tests. A mode passing the DigitalIO test returns the flag
        /// without the UhveControl test being tried.
        /// </summary>
        public bool TestAutoDetection() {
            int currentMode = QueryDigitalIOControlMode();
            if (DigitalPortMode.DigitalIO.Test(currentMode)) return autoDetectionEnabled;
            if (DigitalPortMode.UhveControl.Test(currentMode)) return true;
            return autoDetectionEnabled;
        }

        /// <summary>
        /// The unit is configured only after the port is in UHVE control mode, and torn down before
        /// that mode is switched off. On a SetupException, the unit is torn down, the mode is
        /// cleared, the state is reset to NotDetected, and the exception is rethrown. CommandIssued
        /// fires in every case.
        /// </summary>
        public override void SetUp() {
            if (!operable) return;
            commandIssuing(this, EventArgs.Empty);
            try {
                if (IsDigitalIOControlModeEnabled()) {
                    SetDigitalIOControlMode(DigitalPortMode.UhveControl, Switch.On);
                    ThrowOnOnlineError();
                    configurator.SetUp();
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

        /// <summary>
        /// Rethrowing dispatches on the exception's runtime type. Catch clauses are tried in order,
        /// so the two specific types disconnect, and any other
        /// ExternalResourceCommunicationException is swallowed.
        /// </summary>
        void IExternalResourceControl.AbortCommunication(ExternalResourceCommunicationException e) {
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
        /// The empty default handlers let these events be raised without a null check.
        /// </summary>
        event EventHandler activeChanged = (sender, args) => { };
        event EventHandler commandIssuing = (sender, args) => { },
            commandIssued = (sender, args) => { };

        /// <summary>
        /// Raises ActiveChanged even when the new state equals the old one.
        /// </summary>
        private State Update(State state) {
            var ret = this.state = state;
            activeChanged(this, EventArgs.Empty);
            return ret;
        }

        /// <summary>
        /// Errors from ThrowOnError propagate, except that offline operation is not treated as a
        /// failure.
        /// </summary>
        private void ThrowOnOnlineError() {
            try { ThrowOnError(); }  catch (OfflineOperationException) { }
        }

        private void SetDigitalIOControlMode(DigitalPortMode mode, Switch option) {
            try { Context.Cuio.Write(new Ermod(mode, option)); }  catch (OfflineOperationException) { }
        }

        /// <summary>
        /// The buffer is cleared before the query so that the read parses this reply and not
        /// earlier output.
        /// </summary>
        private int QueryDigitalIOControlMode() {
            try { Context.Cuio.ClearBuffer();
                Context.Cuio.Write(new ErmodQ());
                return ErmodQR.Parse(Context.Cuio.ReadAsString()).Mode;
            } catch (OfflineOperationException) { return 0; }
        }

        private bool IsDigitalIOControlModeEnabled() {
            return configurator.Uhvu.Enabled;
        }

        /// <summary>
        /// Tears down before marking the unit Disconnected, so listeners to ActiveChanged see the
        /// unit already released before the error event is signalled.
        /// </summary>
        private void Disconnect() {
            configurator.TearDown();
            Update(State.Disconnected);
            communicationErrorOccurred.Set();
        }

        #region Diagnosis
        /// <summary>
        /// True only when connected, with the configuration enabled and both SMU names non-empty.
        /// </summary>
        private bool TestDiagnosable() {
            if (state != State.Connected) return false;
            var uhvu = configurator.Uhvu;
            return uhvu.Enabled && uhvu.VSmu.Name.Length > 0 && uhvu.ISmu.Name.Length > 0;
        }

        /// <summary>
        /// These three DC source checks differ only in the two trailing numbers passed with
        /// DcSource.
        /// </summary>
        private void DiagnoseHighVoltageDisable() { Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.DcSource, 0, 1)); }
        private void DiagnoseHighVoltageEnable() { Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.DcSource, 1, 1)); }
        private void DiagnoseInterlockOpen() { Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.DcSource, 1, 0)); }
        /// <summary>
        /// Sends three separate queries in order, each raising its own command events; an exception
        /// from one stops the ones after it.
        /// </summary>
        private void DiagnoseOutput() { 
            Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.Vhv));
            Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.Ihv)); 
            Diagnose(new EruhvdiagQ(EruhvdiagQ.Diagnosis.Vadp));
        }

        /// <summary>
        /// The error queue is cleared first so that the check after the reply reports only errors
        /// raised by this query. The timeout is 20 s, passed as 20000 ms. The parsed reply is
        /// discarded, so a reply that fails to parse surfaces only as an exception.
        /// </summary>
        private void Diagnose(EruhvdiagQ eruhvdiagQ) { if (!operable) return;
            commandIssuing(this, EventArgs.Empty); 
            try { Context.Cuio.ClearError();
                var reply = Context.Cuio.QueryAsString(eruhvdiagQ, (int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                EruhvdiagQR.Parse(reply); 
                ThrowOnOnlineError();
            } finally { commandIssued(this, EventArgs.Empty); }  
        }
        #endregion

        private void Idle() {
            new PortControl(Context).Idle();
        }
        enum State { NotDetected, Connected, Disconnected }
    }

    /// <summary>
    /// A null Uhvu, whether given to the constructor or to the setter, is replaced by a new
    /// UhvuConfiguration, so Uhvu is never null.
    /// </summary>
    public class UhvePreset {
        private bool autoDetectionEnabled;
        private UhvuConfiguration uhvu;
        public UhvePreset() : this(false, null) { }
        public UhvePreset(bool autoDetectionEnabled, UhvuConfiguration uhvu) {
            this.autoDetectionEnabled = autoDetectionEnabled;
            this.uhvu = uhvu == null ? new UhvuConfiguration() : uhvu;
        }
        public bool AutoDetectionEnabled { get { return autoDetectionEnabled; } set { autoDetectionEnabled = value; } }
        public UhvuConfiguration Uhvu { get { return uhvu; } set { uhvu = value == null ? new UhvuConfiguration() : value; } }
    }
}
