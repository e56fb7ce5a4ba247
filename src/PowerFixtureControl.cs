/*
 * Drives a power fixture through the mainframe's digital I/O port and reports its connection state
 * and temperatures. A PowerFixture configurator, restored from a preset, holds the settings for
 * each unit. SetUp uses those settings to turn the fixture control mode on or off and then updates
 * a three-value state. Every write to that state raises activeChanged. Apply, self test, self
 * calibration and diagnosis run their work through ExecWithCuioLockContext and then call Idle. The
 * operable flag is set by Sync and cleared by Terminate and Reset. SetUp, self test, calibration
 * and diagnosis all do nothing while it is false.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Environment = System.Environment;
using ICommand = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ICommand;
using IExternalResourceControl = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IExternalResourceControl;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class PowerFixtureControl :
        Setup , IPowerFixtureControl , IThermometerControl ,
        Spa.Functions.IExternalResourceControl
    {
        /// <summary>
        /// QueryTemperature returns this in place of a reading when the query times out, so callers
        /// can tell a timed-out channel from a measured one.
        /// </summary>
        const double ImpossibleTemp = -300.0;

        /// <summary>
        /// The constructor starts the state at NotDetected. Only SetUp can reach Connected, and
        /// only Disconnect can reach Disconnected.
        /// </summary>
        enum State
        {
            NotDetected   , 
            Connected     ,
            Disconnected  ,
        }

        /// <summary>
        /// The constructor gives these empty handlers, so raising them never needs a null check.
        /// </summary>
        event EventHandler activeChanged;
        event EventHandler commandIssuing;
        event EventHandler commandIssued;

        /// <summary>
        /// This starts false, so no command goes out until Sync or the Operable setter turns it on.
        /// </summary>
        bool operable;
        bool autoDetectionEnabled;
        PowerFixture           configurator;
        /// <summary>
        /// Disconnect sets this event. As an AutoResetEvent it wakes one waiter and then resets by
        /// itself.
        /// </summary>
        AutoResetEvent         communicationErrorOccurred;
        State                  state;
        /// <summary>
        /// This holds the failure from the last UHCU self test. While it is non-null, self
        /// calibration is not offered and ListDiagnosables returns an empty list. A passing self
        /// test sets it back to null.
        /// </summary>
        PowerFixtureUhcuSelfTestFailedException selfTestFailure;

        /////////////////////////////////////////////////////////////////////
        // Constructors
        ////

        public PowerFixtureControl(ISetupContext context)
            : this(context, new PowerFixturePreset())
        {
        }

        /////////////////////////////////////////////////////////////////////
        // Initializing
        ////
        public PowerFixtureControl(ISetupContext context, PowerFixturePreset preset)
            : base(context)
        {
            Throw.ForNull(preset);
            this.autoDetectionEnabled = preset.AutoDetectionEnabled;
            // The configurator must exist before its units can be restored. The units are restored
            // in the same order that Restore uses.
            this.configurator = new PowerFixture(context);
            configurator.Uhcu.Restore(preset.Uhcu);
            configurator.Hcu .Restore(preset.Hcu);
            configurator.Drain.Restore(preset.Drain);
            configurator.Gate .Restore(preset.Gate);
            configurator.Thermometer.Restore(preset.Thermometer);
            // The event starts unsignaled, so a waiter blocks until the first Disconnect.
            this.communicationErrorOccurred = new AutoResetEvent(false);
            this.state = State.NotDetected;
            // These no-op lambdas are what make the unguarded event invocations in SetUp, Update
            // and the command methods safe on null.
            this.activeChanged  = (sender , args) => { };
            this.commandIssuing = (sender , args) => { };
            this.commandIssued  = (sender , args) => { };
            this.selfTestFailure = null;
        }

        /// <summary>
        /// Both ActiveChanged interface events forward to the same activeChanged delegate, so a
        /// subscriber through either interface gets every state change.
        /// </summary>
        event EventHandler Spa.Functions.IExternalResourceControl.ActiveChanged
        {
            add    {         activeChanged  += value; }
            remove { activeChanged  -= value; }
        }

        event EventHandler Spa.Functions.IExternalResourceControl.CommandIssuing
        {
            add    {         commandIssuing += value; }
            remove {         commandIssuing -= value; }
        }

        event EventHandler Spa.Functions.IExternalResourceControl.CommandIssued
        {
            add    {         commandIssued  += value; }
            remove {         commandIssued  -= value; }
        }

        /////////////////////////////////////////////////////////////////////
        // Properties
        ////
        Primitives.ServiceInterface.IPowerFixture 
            IPowerFixtureControl.                 Configurator
            { get { return configurator; } }

        /// <summary>
        /// The interface property and the public property read and write the same field.
        /// </summary>
        bool IPowerFixtureControl.AutoDetectionEnabled
        {
            get    {         return autoDetectionEnabled; }
            set    { autoDetectionEnabled = value; }
        }

        public bool AutoDetectionEnabled
        {
            get    {         return autoDetectionEnabled; }
            set    {         autoDetectionEnabled = value; }
        }

        public bool Operable
        {
            get    { return operable;     }
            set    { operable     = value; }
        }

        /// <summary>
        /// The text follows the current state. The default branch can't be reached with the three
        /// defined values.
        /// </summary>
        string IPowerFixtureControl.          Status
        {
            get
            {
                switch (state)
                {
                    case State.NotDetected:  return "Not Detected";
                    case State.Connected:    return "Communication Established";
                    case State.Disconnected: return "Communication Lost";
                    default:                 return "Unknown";
                }
            }
        }

        /// <summary>
        /// This is true only while Connected and when the configuration lists at least one UHCU. A
        /// recorded self-test failure does not block it, so a failed test can be run again.
        /// </summary>
        bool IPowerFixtureControl.            SelfTestExecutable
        {
            get
            {
                switch (state)
                {
                    case State.Connected:
                        return 0 < Context.Configuration.Uhcus.Count;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Besides the self-test conditions, this also requires that the last self test did not
        /// fail.
        /// </summary>
        bool IPowerFixtureControl.            SelfCalibrationExecutable
        {
            get
            {
                switch (state)
                {
                    case State.Connected:
                        return 0 < Context.Configuration.Uhcus.Count && selfTestFailure == null ;
                    default:
                        return false;
                }
            }
        }

        bool IPowerFixtureControl.            IsAgB1506A_HC
        {
            get { return Context.Configuration.IsAgB1506A_HC(); }
        }

        bool IPowerFixtureControl.            IsAgB1506A_Hx0
        {
            get { return Context.Configuration.IsAgB1506A_Hx0(); }
        }

        /////////////////////////////////////////////////////////////////////
        // Implementation of IExternalResourceControl
        ////
        bool Spa.Functions.IExternalResourceControl.Active { get { return state == State.Connected; } }

        AutoResetEvent IExternalResourceControl.CommunicationErrorOccurred
        {
            get    { return communicationErrorOccurred; }
        }

        /////////////////////////////////////////////////////////////////////
        // Applying
        ////
        void IPowerFixtureControl.
            Apply()
        {
            // Idle runs only if the locked SetUp returns normally. An exception from SetUp
            // propagates and skips it.
            ExecWithCuioLockContext(SetUp);
            Idle();
        }

        /////////////////////////////////////////////////////////////////////
        // Self Test
        ////
        void IPowerFixtureControl.
            ExecuteSelfTest()
        {
            ExecWithCuioLockContext(ExecuteUhcuSelfTest);
            Idle();
        }

        /////////////////////////////////////////////////////////////////////
        // Self Calibration
        ////
        void IPowerFixtureControl.
            ExecuteSelfCalibration()
        {
            ExecWithCuioLockContext(ExecuteUhcuSelfCalibration);
            Idle();
        }

        /////////////////////////////////////////////////////////////////////
        // Diagnosis
        ////
        IList<PowerFixtureDiagnosis> IPowerFixtureControl.
            GetDiagnosables()
        {
            return ListDiagnosables();
        }

        void IPowerFixtureControl.
            Diagnose(PowerFixtureDiagnosis diagnosis)
        {
            // A diagnosis value not listed here runs no query, but Idle is still called.
            switch (diagnosis)
            {
                case PowerFixtureDiagnosis.KelvinOpen:    ExecWithCuioLockContext(DiagnoseKelvinOpen); break;
                case PowerFixtureDiagnosis.NonKelvinShort: ExecWithCuioLockContext(DiagnoseNonKelvinShort); break;
                case PowerFixtureDiagnosis.KelvinShort:   ExecWithCuioLockContext(DiagnoseKelvinShort); break;
                case PowerFixtureDiagnosis.GateShort:     ExecWithCuioLockContext(DiagnoseGateShort); break;
                case PowerFixtureDiagnosis.GateDrainSourceShort: ExecWithCuioLockContext(DiagnoseGateDrainSourceShort); break;
                case PowerFixtureDiagnosis.AuxForceShort: ExecWithCuioLockContext(DiagnoseAuxForceShort); break;
                case PowerFixtureDiagnosis.AuxSenseShort: ExecWithCuioLockContext(DiagnoseAuxSenseShort); break;
            }
            Idle();
        }

        /////////////////////////////////////////////////////////////////////
        // Setting Up
        ////
        public bool TestAutoDetection()
        {
            // The DigitalIO test comes first, so when the mode passes both tests the stored flag
            // wins. The result is true regardless of the flag only for a mode that passes just the
            // PowerFixtureControl test.
            int mode = QueryDigitalIOControlMode();
            if (DigitalPortMode.DigitalIO.Test(mode))
            {
                return autoDetectionEnabled;
            }
            if (DigitalPortMode.PowerFixtureControl.Test(mode))
            {
                return true;
            }
            return autoDetectionEnabled;
        }

        /// <summary>
        /// With operable false this returns before raising commandIssuing, so no issuing/issued
        /// pair is raised.
        /// </summary>
        public override void          SetUp()
        {
            if (!this.operable)
            {
                return;
            }
            commandIssuing(this, EventArgs.Empty);
            try
            {
                try
                {
                    // The fixture mode is needed when the UHCU, Drain, Gate or Thermometer is
                    // enabled. The HCU setting has no effect on this choice.
                    if (IsDigitalIOControlModeEnabled())
                    {
                        // The control mode is switched on and checked for errors before the
                        // configurator sends its setup. The state becomes Connected only after
                        // both succeed.
                        SetDigitalIOControlMode(
                            DigitalPortMode.PowerFixtureControl, Switch.On);
                        ThrowOnOnlineError();
                        configurator.SetUp();
                        Update(State.Connected);
                    }
                    else
                    {
                        // Here the order is reversed: the configurator is torn down and the state
                        // marked NotDetected before the mode is switched off.
                        configurator.         TearDown();
                        Update(State.NotDetected);
                        SetDigitalIOControlMode(
                            DigitalPortMode.PowerFixtureControl, Switch.Off);
                        ThrowOnOnlineError();
                    }
                }
                catch (PowerFixtureUhcuSelfTestFailedException)
                {
                    // A UHCU self-test failure during setup still counts as a connection. The
                    // state stays Connected so SelfTestExecutable remains true and the test can be
                    // repeated.
                    Update(State.Connected);
                    throw;
                }
                catch (InvalidResourceDescriptorException)
                {
                    // A bad resource descriptor or a setup failure tears down, switches the mode
                    // off and reverts to NotDetected before rethrowing. Any other exception leaves
                    // the state as it was.
                    NotDetected();
                    throw;
                }
                catch (SetupException)
                {
                    NotDetected();
                    throw;
                }
                // This is reached only after the try block completes without an exception. The
                // configurator decides here whether its own condition should raise an exception.
                configurator.ThrowOperableException();
            }
            finally
            {
                // This is raised whether or not setup threw, so every commandIssuing is paired
                // with commandIssued.
                commandIssued(this, EventArgs.Empty);
            }
        }

        void Spa.Functions.IExternalResourceControl . AbortCommunication()
        {
            Disconnect();
        }

        /// <summary>
        /// Rethrowing e lets the catch clauses choose by runtime type. A fixture communication
        /// error or a mainframe reset disconnects. Any other ExternalResourceCommunicationException
        /// is swallowed and leaves the state unchanged.
        /// </summary>
        void Spa.Functions.IExternalResourceControl . AbortCommunication(ExternalResourceCommunicationException e)
        {
            try
            {
                throw e;
            }
            catch (PowerFixtureCommunicationException)
            {
                Disconnect();
            }
            catch (MainFrameResetException)
            {
                Disconnect();
            }
            catch (ExternalResourceCommunicationException)
            {
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Preserving and Restoring
        ////
        public PowerFixturePreset Preserve()
        {
            // The snapshot holds the auto-detection flag and each unit's settings, HCU and
            // thermometer included. It does not hold the connection state or the operable flag.
            return new PowerFixturePreset(
                this.autoDetectionEnabled,
                configurator.Uhcu.Preserve(),
                configurator.Hcu.Preserve(),
                configurator.Drain.Preserve(),
                configurator.Gate.Preserve(),
                configurator.Thermometer.Preserve());
        }

        /// <summary>
        /// Like the constructor, this restores only settings. The state, the operable flag and
        /// selfTestFailure are left as they are until the next SetUp.
        /// </summary>
        public void Restore(PowerFixturePreset preset)
        {
            Throw.ForNull(preset);
            this.autoDetectionEnabled = preset.AutoDetectionEnabled;
            configurator.Uhcu.Restore(preset.Uhcu);
            configurator.Hcu .Restore(preset.Hcu);
            configurator.Drain.Restore(preset.Drain);
            configurator.Gate .Restore(preset.Gate);
            configurator.Thermometer.Restore(preset.Thermometer);
        }

        /////////////////////////////////////////////////////////////////////
        // Terminating
        ////
        public  void Terminate()
        {
            // Clearing operable makes SetUp, self test, calibration and diagnosis return without
            // sending anything.
            this.operable = false;
        }

        /////////////////////////////////////////////////////////////////////
        // Resuming from Offline
        ////
        public void Sync()
        {
            operable = true;
        }

        public void Reset()
        {
            operable = false;
        }

        /////////////////////////////////////////////////////////////////////
        // Private Method
        ////
        State Update(State state)
        {
            // The finally block raises activeChanged after every write, even when the value is
            // unchanged. For example, two SetUp calls with enabled units raise it twice. The
            // return value is the new state.
            try
            {
                return this.state = state;
            }
            finally
            {
                activeChanged(this, EventArgs.Empty);
            }
        }

        void ThrowOnOnlineError()
        {
            try
            {
                // Errors the instrument reports still throw. Only the exception raised in offline
                // mode is swallowed, so offline work can proceed as if it succeeded.
                this.ThrowOnError();
            }
            catch (OfflineOperationException) {}
        }

        void SetDigitalIOControlMode(DigitalPortMode mode, Switch option)
        {
            try
            {
                // An offline write is ignored, which leaves the mode unchanged instead of failing
                // the caller.
                this.Context.Cuio.Write(new Ermod(mode, option));
            }
            catch (OfflineOperationException) {}
        }

        int QueryDigitalIOControlMode()
        {
            try
            {
                // The buffer is cleared first so that a stale response left from an earlier query
                // is not parsed as this reply.
                this.Context.Cuio.ClearBuffer();
                this.Context.Cuio.Write(new ErmodQ());
                return ErmodQR.Parse(this.Context.Cuio.ReadAsString()).Mode;
            }
            catch (OfflineOperationException)
            {
                // Offline there is no instrument to ask, so the mode reads as 0.
                return 0;
            }
        }

        bool IsDigitalIOControlModeEnabled()
        {
            return configurator.Uhcu   .Enabled ||
                   configurator.Drain  .Enabled ||
                   configurator.Gate   .Enabled ||
                   configurator.Thermometer.Enabled;
        }

        void Disconnect()
        {
            // The state is updated before the event is set, so a waiter that wakes on the event
            // already sees Disconnected.
            configurator.TearDown();
            Update(State.Disconnected);
            communicationErrorOccurred.Set();
        }

        void NotDetected()
        {
            // Unlike Disconnect, this also switches the fixture control mode off and does not
            // signal communicationErrorOccurred.
            configurator.TearDown();
            SetDigitalIOControlMode(DigitalPortMode.PowerFixtureControl, Switch.Off);
            Update(State.NotDetected);
        }

        /////////////////////////////////////////////////////////////////////
        // Implementation of IThermometerControl
        ////
        int IThermometerControl.Channels {get {return 2;}}

        bool IThermometerControl.Enabled()
        {
            return
                state == State.Connected &&
                (
                    configurator.Thermometer.T1Enabled ||
                    configurator.Thermometer.T2Enabled
                );
        }

        /// <summary>
        /// Channels are numbered from 1. With ch = 0 or ch = 3 this throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        bool IThermometerControl.Enabled(int ch)
        {
            switch (ch)
            {
                case 1:
                    return
                        state == State.Connected &&
                        configurator.Thermometer.T1Enabled;

                case 2:
                    return
                        state == State.Connected &&
                        configurator.Thermometer.T2Enabled;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The array needs at least two slots: index 0 is T1 and index 1 is T2. A disabled channel
        /// gets NaN. When not Connected, the array is left untouched.
        /// </summary>
        void IThermometerControl.GetTemperature(double [] temp, TimeSpan timeout)
        {
            if (state == State.Connected)
            {
                temp[0] = configurator.Thermometer.T1Enabled ? QueryTemperature(ErpftempQ.Channels.T1) : double.NaN;
                temp[1] = configurator.Thermometer.T2Enabled ? QueryTemperature(ErpftempQ.Channels.T2) : double.NaN;
            }
        }

        TimeSpan IThermometerControl.Interval { get { return configurator.Thermometer.Interval; } }

        string IThermometerControl.Format { get { return configurator.Thermometer.Format; } }

        /// <summary>
        /// Starting is needed either when auto detection may connect later or when the fixture is
        /// already connected.
        /// </summary>
        bool IThermometerControl.DoINeedStart { get { return autoDetectionEnabled || state == State.Connected; } }

        event EventHandler IThermometerControl.ActiveChanged
        {
            add    {         activeChanged  += value;  }
            remove {         activeChanged  -= value;  }
        }

        private double QueryTemperature(ErpftempQ.Channels ch)
        {
            // The lock is held for the whole wait and query, so other users of the port wait until
            // the temperature read finishes.
            using (Context.Cuio.LockContext())
            {
                // The wait repeats in one-second slices until WaitForIssue returns true. There is
                // no overall limit in this loop.
                while (!this.Context.Cuio.WaitForIssue(TimeSpan.FromSeconds(1)))
                {
                }
                try
                {
                    Context.Cuio.ClearBuffer();
                    String response = Context.Cuio.QueryAsString(new ErpftempQ(ch));
                    return ErpftempQR.Parse(response).Temperature;
                }
                catch (OfflineOperationException)
                {
                    // Offline there is no reading, so 0 is returned. A timeout instead returns
                    // ImpossibleTemp.
                    return 0;
                }
                catch (TimeoutException)
                {
                    return ImpossibleTemp;
                }
            }
        }

// ------------------
// private methods
        /////////////////////////////////////////////////////////////////////
        // Self Test
        ////
        void ExecuteUhcuSelfTest()
        {
            if (!this.operable)
            {
                return;
            }
            commandIssuing(this, EventArgs.Empty);
            try
            {
                // The error queue is cleared first so ThrowOnOnlineError reports only errors from
                // this self test. The 10-second limit is passed as 10000 milliseconds.
                Context.Cuio.ClearError();
                // The parsed reply is discarded. Pass or fail is decided by the error check that
                // follows.
                ErpfuhctstQR.Parse(
                    this.Context.Cuio.QueryAsString(
                        new ErpfuhctstQ(), (int) TimeSpan.FromSeconds(10).TotalMilliseconds));
                try
                {
                    ThrowOnOnlineError();
                }
                catch (PowerFixtureUhcuSelfTestFailedException e)
                {
                    // The failure is recorded and then rethrown, so it blocks calibration and
                    // diagnosis until a later self test passes.
                    throw selfTestFailure = e;
                }
                // This is reached only when the error check passes. An exception other than a
                // self-test failure leaves the previous value in place.
                selfTestFailure = null;
            }
            finally
            {
                commandIssued(this, EventArgs.Empty);
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Self Calibration
        ////
        void ExecuteUhcuSelfCalibration()
        {
            if (!this.operable)
            {
                return;
            }
            commandIssuing(this, EventArgs.Empty);
            try
            {
                // This follows the same pattern as the self test: clear errors, run the query with
                // a 10-second limit, then check errors. No failure is recorded here.
                Context.Cuio.ClearError();
                ErpfuhccalQR.Parse(
                    this.Context.Cuio.QueryAsString(
                        new ErpfuhccalQ(), (int) TimeSpan.FromSeconds(10).TotalMilliseconds));
                ThrowOnOnlineError();
            }
            finally
            {
                commandIssued(this, EventArgs.Empty);
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Diagnosis
        ////
        IList<PowerFixtureDiagnosis> ListDiagnosables()
        {
            IList<PowerFixtureDiagnosis> list = new List<PowerFixtureDiagnosis>();
            // The list is empty unless the state is Connected and the last self test did not fail.
            switch (state)
            {
                case State.Connected:
                    if (this.selfTestFailure != null) {return list;}
                    break;
                default:
                    return list;
            }
            var configData = Context.Configuration;
            if (configData.MainFrame.Model == "B1506A")
            {
                // On a B1506A, GateDrainSourceShort is always offered. The two Aux diagnoses are
                // added only when the configuration is not the Hx0 variant.
                list.Add(PowerFixtureDiagnosis.GateDrainSourceShort);

                if (Context.Configuration.IsAgB1506A_Hx0() == false)
                {
                    // for Aux V/I Measurement Unit Diagnosis
                    list.Add(PowerFixtureDiagnosis.AuxForceShort);
                    list.Add(PowerFixtureDiagnosis.AuxSenseShort);
                }
            }
            else
            {
                var uhcu   = this.configurator.Uhcu  ;
                var drain  = this.configurator.Drain ;
                var gate   = this.configurator.Gate  ;
                // A unit counts only when it is enabled and has a non-empty name assigned. For
                // example, a Drain that is enabled with only HpSmu named, and a disabled UHCU,
                // give NonKelvinShort and KelvinShort. An enabled, named Gate also adds GateShort.
                bool isUhcu      = uhcu.Enabled && drain.Uhcu.Name.Length > 0;
                bool isDrainHvSmu = drain.Enabled  && drain.HvSmu.Name.Length > 0;
                bool isDrainHpSmu = drain.Enabled  && drain.HpSmu.Name.Length > 0;
                bool isGate      = gate.Enabled  && gate.Driver.Name.Length > 0;
                if (isUhcu || isDrainHvSmu)
                {
                    list.Add(PowerFixtureDiagnosis.KelvinOpen);
                }
                if (isDrainHpSmu)
                {
                    list.Add(PowerFixtureDiagnosis.NonKelvinShort);
                }
                if (isUhcu || isDrainHvSmu || isDrainHpSmu)
                {
                    list.Add(PowerFixtureDiagnosis.KelvinShort);
                }
                if (isGate)
                {
                    list.Add(PowerFixtureDiagnosis.GateShort);
                }
            }
            return list;
        }

        void DiagnoseKelvinOpen()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.KelvinOpen));
        }

        void DiagnoseNonKelvinShort()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.NonKelvinShort));
        }

        void DiagnoseKelvinShort()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.KelvinShort));
        }

        void DiagnoseGateShort()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.GateShort));
        }

        void 
            DiagnoseGateDrainSourceShort()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.GateDrainSourceShort));
        }

        void DiagnoseAuxForceShort()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.AuxForceShort));
        }

        void DiagnoseAuxSenseShort()
        {
            Diagnose(new ErpfdiagQ(ErpfdiagQ.Diagnosis.AuxSenseShort));
        }

        /// <summary>
        /// Each diagnosis query runs the same sequence as self calibration. This returns without
        /// any query while not operable.
        /// </summary>
        void Diagnose(ErpfdiagQ erpfdiagQ)
        {
            if (!this.operable)
            {
                return;
            }
            commandIssuing(this, EventArgs.Empty);
            try
            {
                Context.Cuio.ClearError();
                ErpfdiagQR.Parse(
                    this.Context.Cuio.QueryAsString(
                        erpfdiagQ, (int)TimeSpan.FromSeconds(10).TotalMilliseconds));
                ThrowOnOnlineError();
            }
            finally
            {
                commandIssued(this, EventArgs.Empty);
            }
        }

        void Idle()
        {
            // A new PortControl is built on each call. It puts the ports idle after every public
            // operation.
            var portControl = new PortControl(Context);
            portControl.Idle();
        }

        public void SyncAllConfigurators()
        {
            // Any non-empty value of this variable enables the sync. When it is unset or empty,
            // the configurators are left alone.
            String env = Environment.GetEnvironmentVariable("EE_SYNC_POWER_FIXTURE_CONFIGURATION");
            if (String.IsNullOrEmpty(env))
            {
                return;
            }
            // Only UHCU, HCU, Drain and Gate are synced. The thermometer is not.
            configurator.Uhcu  .Sync();
            configurator.Hcu   .Sync();
            configurator.Drain .Sync();
            configurator.Gate  .Sync();
        }

    }

}
