/*
 * Builds and runs a capacitance-voltage sweep measurement from ten setup parts: port, sweep
 * source, bias, impedance mode, monitor, timing, CMU ADC, SMU ADC, wait time and selector relay.
 * Each part is preset on construction and again by Preset. CollectData reports the data a run can
 * produce. SelectData splits a chosen descriptor set among monitor, sweep and bias readers, and
 * any descriptor none of them claims goes to a NaN generator. InvokeMeasurement sets every part up
 * in a fixed order, queues the bias setup, then steps the secondary sweep, triggering and reading
 * rows until each step's data ends. If no selection was made, readers are built from the primary
 * sweep's descriptors before GetData or a run.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
    using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Functions;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Library;
    using Agilent.B1500.ObjectModels;
    using System;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Abstract base for C-V sweep functions; subclasses supply the concrete setup objects through
    /// the protected constructor and can reach them through the protected fields.
    /// </summary>
    [Guid("2D951775-2E2B-4987-8DA0-1E1460A2F6C1")]
    [XmlRoot("CvSweepSetupFunctionBase", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public abstract class CvSweepSetupFunctionBase : MeasurementFunction, ICvSweepSetupFunction {
        /// <summary>
        /// Timeout passed to every reader Read call in StepAndFeed; a read that times out raises
        /// TimeoutException, which the inner read loop handles.
        /// </summary>
        private const int feedTimeout = 1500;

        protected MultiChannelPortSetup port;
        protected CvSweepSourceSetup sweep;
        protected MultiChannelBiasSetup bias;
        protected CmuImpedanceModeSetup impedanceMode;
        protected CvSweepMonitorSetup monitor;
        protected CvSweepTimingSetup timing;
        protected CmuAdcSetup adc;
        protected AdcSetup smuAdc;
        protected WaitTimeSetup wait;
        protected SelectorSemiconductorRelaySetup selectorRelay;
        /// <summary>
        /// Created per instance and never cloned; StepAndFeed fires it once per secondary step, and
        /// AbortMeasurement and a stalled step abort it.
        /// </summary>
        private InternalTrigger trigger;
        /// <summary>
        /// The reader fields stay null until SelectData or SecureDataReaders fills them;
        /// StepAndFeed dereferences all four without checks.
        /// </summary>
        private IChannelDataReader sweepDataReader;
        private IChannelDataReader biasDataReader;
        private IChannelDataReader monitorDataReader;
        private NanDataGeneratorSet nanDataReader;

        protected
        CvSweepSetupFunctionBase(ISetupContext context,
                MultiChannelPortSetup port,
                CvSweepSourceSetup sweep,
                MultiChannelBiasSetup bias,
                CmuImpedanceModeSetup impedanceMode,
                CvSweepMonitorSetup monitor,
                CvSweepTimingSetup timing,
                CmuAdcSetup adc,
                AdcSetup smuAdc,
                WaitTimeSetup wait,
                SelectorSemiconductorRelaySetup selectorRelay) : base(context) {
            // All ten arguments are checked before any Preset call, so a null argument fails here
            // rather than partway through assigning fields.
            Throw.ForNullArgs(port, sweep, bias, impedanceMode, monitor, timing, adc, smuAdc, wait,
                    selectorRelay);
            (this.port = port).Preset(context);
            (this.sweep = sweep).Preset(context);
            (this.bias = bias).Preset(context);
            (this.impedanceMode = impedanceMode).Preset(context);
            (this.monitor = monitor).Preset(context);
            (this.timing = timing).Preset(context);
            (this.adc = adc).Preset(context);
            (this.smuAdc = smuAdc).Preset(context);
            (this.wait = wait).Preset(context);
            (this.selectorRelay = selectorRelay).Preset(context);
            // The trigger is bound to the same context as the setups; the readers are left for
            // CreateDataReaders to build.
            trigger = new InternalTrigger(context);
            sweepDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }

        protected
        CvSweepSetupFunctionBase(CvSweepSetupFunctionBase x) : base(x) {    //복사 생성자
            // Each setup is cloned, so the copy and the source can be changed independently; the
            // trigger is new and readers are reset, so a copy must select data again.
            port = (MultiChannelPortSetup) x.port.Clone();
            sweep = (CvSweepSourceSetup) x.sweep.Clone();
            bias = (MultiChannelBiasSetup) x.bias.Clone();
            impedanceMode = (CmuImpedanceModeSetup) x.impedanceMode.Clone();
            monitor = (CvSweepMonitorSetup) x.monitor.Clone();
            timing = (CvSweepTimingSetup) x.timing.Clone();
            adc = (CmuAdcSetup) x.adc.Clone();
            smuAdc = (AdcSetup) x.smuAdc.Clone();
            wait = (WaitTimeSetup) x.wait.Clone();
            selectorRelay = (SelectorSemiconductorRelaySetup) x.selectorRelay.Clone();
            trigger = new InternalTrigger(Context);
            sweepDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }

        [XmlIgnore]
        IMultiChannelPortSetup ICvSweepSetupFunction.Port { get { return port; } }

        [XmlIgnore]
        public MultiChannelPortSetup Port { get { return port; } }

        [XmlIgnore]
        ICvSweepSourceSetup ICvSweepSetupFunction.Sweep { get { return sweep; } }

        [XmlIgnore]
        public CvSweepSourceSetup Sweep { get { return sweep; } }

        [XmlIgnore]
        IMultiChannelBiasSetup ICvSweepSetupFunction.Bias { get { return bias; } }

        [XmlIgnore]
        public MultiChannelBiasSetup Bias { get { return bias; } }

        [XmlIgnore]
        ICmuImpedanceModeSetup ICvSweepSetupFunction.ImpedanceMode { get { return impedanceMode; } }

        [XmlIgnore]
        public CmuImpedanceModeSetup ImpedanceMode { get { return impedanceMode; } }

        [XmlIgnore]
        ICvSweepMonitorSetup ICvSweepSetupFunction.Monitor {
            get { return monitor; }
        }

        [XmlIgnore]
        public CvSweepMonitorSetup Monitor { get { return monitor; } }

        [XmlIgnore]
        ICvSweepTimingSetup ICvSweepSetupFunction.Timing {
            get { return timing; }
        }

        [XmlIgnore]
        public CvSweepTimingSetup Timing { get { return timing; } }

        [XmlIgnore]
        ICmuAdcSetup ICvSweepSetupFunction.Adc { get { return adc; } }

        /// <summary>
        /// Adc, SmuAdc and Wait are protected on the class but public through the interface, so
        /// outside callers reach them only through ICvSweepSetupFunction.
        /// </summary>
        [XmlIgnore]
        protected CmuAdcSetup Adc { get { return adc; } }

        [XmlIgnore]
        IAdcSetup ICvSweepSetupFunction.SmuAdc { get { return smuAdc; } }

        [XmlIgnore]
        protected AdcSetup SmuAdc { get { return smuAdc; } }

        [XmlIgnore]
        IWaitTimeSetup ICvSweepSetupFunction.Wait { get { return wait; } }

        [XmlIgnore]
        protected WaitTimeSetup Wait { get { return wait; } }

        [XmlIgnore]
        ISelectorSemiconductorRelaySetup ICvSweepSetupFunction.SelectorRelay {
            get { return selectorRelay; }
        }

        [XmlIgnore]
        public SelectorSemiconductorRelaySetup SelectorRelay { get { return selectorRelay; } }

        /// <summary>
        /// Serializable binding that refers back to a CvSweepSetupFunctionBase; Clone copies the
        /// binding through the protected copy constructor.
        /// </summary>
        [XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions.CvSweepSetupFunctionBase")]
        public class Binding : MeasurementFunction.Binding {

            /// <summary>
            /// Constructor for XML serialization. Don't use this.
            /// </summary>
            public
            Binding() : base() {          //XML 객체화용 생성자
            }

            public
            Binding(CvSweepSetupFunctionBase target) : base(target) {          //일반 생성자
            }

            protected
            Binding(Binding x) : base(x) {    //복사 생성자
            }

            /// <summary>
            /// Hides the base Bound with a typed view; the cast throws if the bound function is of
            /// another type.
            /// </summary>
            public new CvSweepSetupFunctionBase Bound { 
                get { return (CvSweepSetupFunctionBase) base.Bound; }
            }

            public override MeasurementFunction.Binding Clone() {
                return new Binding(this);
            }
        }

        /// <summary>
        /// Runs the base preset first, then the private Preset, which re-presets every setup and
        /// the trigger against the current Context.
        /// </summary>
        public override void Preset(ISetupContext context) {     //함수 Function Set Preset하기.
            base.Preset(context);
            Preset();
        }

        /// <summary>
        /// Only the sweep and bias setups are inspected; the other parts are not checked here.
        /// </summary>
        public void InspectSetups() {
            sweep.Inspect();
            bias.Inspect();
        }

        public override DatumDescriptorSet CollectData() {       //트레이스 추가하기.
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            sweep.CollectData(buffer);
            impedanceMode.CollectData(buffer);
            bias.CollectData(buffer);
            // The monitor receives the range callbacks before it collects its data, so its level
            // descriptors reflect the current sweep settings.
            monitor.SetGettingMonitorLevel(GetVBiasRange, GetAcLevelRange);
            monitor.CollectData(buffer);
            return buffer;
        }

        public override void SelectData(DatumDescriptorSet selection) {
            Verify.NotNull(selection);
            // Replaces any earlier readers, so a new selection discards the previous split.
            CreateDataReaders(selection);
        }

        public override DatumDescriptorSet GetData() {           //측정 결과 트레이스 읽기.
            // Descriptors are added as sweep, bias, monitor and then NaN; this is the same order
            // the columns take in StepAndFeed's output row.
            SecureDataReaders();
            DatumDescriptorSet result = new DatumDescriptorSet();
            if (sweepDataReader != null) {
                Collect(result, sweepDataReader);
            }
            if (biasDataReader != null) {
                Collect(result, biasDataReader);
            }
            if (monitorDataReader != null) {
                Collect(result, monitorDataReader);
            }
            if (nanDataReader != null) {
                Collect(result, nanDataReader);
            }
            return result;
        }

        public override int Var2Count {
            // Number of secondary sweep points, which is also how many times StepAndFeed triggers.
            get { return sweep.Secondary.Sweep.Sequence.Count; }
        }

        protected override bool InvokeMeasurement() {            //데이터 측정 시작하기. 
            try {
                // Bound before setup, but only called at the end of the inner try once bias is set
                // up.
                FeedingMethod feed = StepAndFeed;
                // Readers must exist before StepAndFeed, which uses all four of them to size its
                // buffer.
                SecureDataReaders();
                // Errors and buffered data left over from an earlier run are cleared before any
                // setup is sent.
                Context.Cuio.ClearError();
                Context.Cuio.ClearBuffer();
                port.SetUp();
                // With a bias-retentive primary sweep the port is retained, and the finally block
                // below then skips Stabilize.
                if (sweep.Primary.BiasRetentive) {
                    port.Retain();
                }
                try {
                    // Each part is set up and checked at once, so the first failure throws and
                    // leaves the later parts not set up; the finally blocks still run.
                    selectorRelay.SetUp();
                    selectorRelay.ThrowOnError();
                    sweep.SetUp();
                    sweep.ThrowOnError();
                    timing.SetUp();
                    timing.ThrowOnError();
                    wait.SetUp();
                    wait.ThrowOnError();
                    adc.SetUp();
                    adc.ThrowOnError();
                    smuAdc.SetUp();
                    smuAdc.ThrowOnError();
                    impedanceMode.SetUp();
                    impedanceMode.ThrowOnError();
                    monitor.SetUp();
                    monitor.ThrowOnError();
                    // An abort requested during setup ends the run before the command queue is
                    // opened.
                    if (Aborting) {
                        return false;
                    }
                    // The bias setup and the sweep steps are issued with the queue open;
                    // StepAndFeed flushes it after each trigger, and CloseQueue runs on every
                    // exit.
                    Context.Cuio.OpenQueue();
                    try {
                        bias.SetUp();
                        bias.ThrowOnError();
                        if (Aborting) {
                            return false;
                        }
                        return feed();
                    } finally {
                        Context.Cuio.CloseQueue();
                    }
                } finally {
                    if (!sweep.Primary.BiasRetentive) {
                        port.Stabilize();
                    }
                }
            } finally {
                // SinkData is called with null on every exit path, including exceptions and
                // aborts, after any rows that StepAndFeed sank.
                SinkData(null);
            }
        }

        protected override void AbortMeasurement() {
            // Aborting the trigger is the only action here; StepAndFeed sees Aborting and leaves
            // its read loop.
            trigger.Abort();
        }

        protected override ErrorCode[] GetErrorMask() {
            // Error code 227 is the only entry in the mask this function returns.
            return new ErrorCode[] {
                new ErrorCode(227)
            };
        }

        /// <summary>
        /// Unlike the constructor, this also presets the trigger.
        /// </summary>
        private void Preset() {
            port.Preset(Context);
            sweep.Preset(Context);
            bias.Preset(Context);
            impedanceMode.Preset(Context);
            monitor.Preset(Context);
            timing.Preset(Context);
            adc.Preset(Context);
            smuAdc.Preset(Context);
            wait.Preset(Context);
            selectorRelay.Preset(Context);
            trigger.Preset(Context);
        }

        private delegate bool FeedingMethod();

        /// <summary>
        /// Gives the monitor a callback for the current frequency and the current impedance mode
        /// setting; it must run before monitor.SelectData.
        /// </summary>
        private void SetupMonitor() {
            monitor.SetGettingFrequency(GetFrequency);
            monitor.SetImpedanceModeSetting(impedanceMode.Setting);
        }

        /// <summary>
        /// Each output row holds the sweep, bias, monitor and NaN columns at fixed offsets. With 2
        /// sweep, 1 bias, 3 monitor and 0 NaN descriptors, offs1 is 2, offs2 is 3, offs3 is 6 and
        /// the row has 6 values. The same buffer is refilled and sunk for every row.
        /// </summary>
        private bool StepAndFeed() {
            int offs0 = 0;
            int offs1 = offs0 + sweepDataReader.DatumDscrs.Count;
            int offs2 = offs1 + biasDataReader.DatumDscrs.Count;
            int offs3 = offs2 + monitorDataReader.DatumDscrs.Count;
            var outBuff = new IQualifiedDouble[
                    sweepDataReader.DatumDscrs.Count +
                    biasDataReader.DatumDscrs.Count +
                    monitorDataReader.DatumDscrs.Count +
                    nanDataReader.DatumDscrs.Count];
            var secSweep = sweep.Secondary.Sweep;
            var secCount = secSweep.Sequence.Count;
            // An asserted error stops further steps, but the method still returns true.
            for (int i = 0; i < secCount && !ErrorAsserted; i++) {
                // End flags are cleared before each step so a flag from the previous step does not
                // end this one at once.
                monitorDataReader.ClearDataEnded();
                sweepDataReader.ClearDataEnded();
                biasDataReader.ClearDataEnded();
                secSweep.Step(i);
                trigger.Trigger();
                // On the last step, a non-retentive port is set down once this final trigger has
                // been issued.
                if ((i == secCount - 1) && !sweep.Primary.BiasRetentive) {
                    port.SetDown();
                }
                // Sends the queued commands for this step so the data for this step can arrive.
                Context.Cuio.FlushQueue();

                bool dataEnded = false;
                // Each pass reads one row: monitor, then sweep, then bias. A negative return from
                // any of them marks the end of this step's data.
                do {
                    try {
                        if (monitorDataReader.Read(feedTimeout,
                                outBuff, offs2) < 0) {
                            dataEnded = true;
                            break;
                        }
                        if (sweepDataReader.Read(feedTimeout,
                                outBuff, offs0) < 0) {
                            dataEnded = true;
                            break;
                        }
                        if (biasDataReader.Read(feedTimeout, 
                                outBuff, offs1) < 0) {
                            dataEnded = true;
                            break;
                        }
                        // NaN columns are filled without a timeout, since they are generated
                        // rather than read.
                        nanDataReader.Read(outBuff, offs3);
                        SinkData(outBuff);
                    } catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException) {
                        // After a timeout, a reader already marked as ended closes the step.
                        // Otherwise an asserted error ends the run with true, and the loop retries
                        // unless an abort is pending.
                        if (monitorDataReader.DataEnded ||
                                sweepDataReader.DataEnded ||
                                biasDataReader.DataEnded) {
                            dataEnded = true;
                            break;
                        }
                        if (ErrorAsserted) {
                            return true;
                        }
                    }
                } while (!Aborting);
                // Leaving the loop through Aborting, rather than through end of data, aborts the
                // trigger and reports failure.
                if (!dataEnded) {
                    trigger.Abort();
                    return false;
                }
            }
            return true;
        }

        private void SecureDataReaders() {
            // Readers are rebuilt when any one of them is missing; the selection then holds only
            // the primary sweep's descriptors.
            if (this.sweepDataReader == null ||
                    this.biasDataReader == null ||
                    this.monitorDataReader == null ||
                    this.nanDataReader == null) {
                DatumDescriptorSet selection = new DatumDescriptorSet();
                sweep.Primary.Sweep.CollectData(selection);
                CreateDataReaders(selection);
            }
        }

        /// <summary>
        /// The monitor chooses first from the full selection. Sweep and bias then choose from what
        /// remains, and anything still unclaimed is served as NaN data.
        /// </summary>
        private void CreateDataReaders(DatumDescriptorSet selection) {
            SetupMonitor();
            monitorDataReader = monitor.SelectData(selection);
            DatumDescriptorSet remaining = selection.Clone();
            remaining.Remove(monitorDataReader.DatumDscrs);
            this.sweepDataReader = sweep.SelectData(remaining);
            this.biasDataReader = bias.SelectData(remaining);
            var nanDscrs = new DatumDescriptorSet();
            for (int i = 0; i < selection.Count; i++) {
                var dscr = selection[i];
                if ((monitorDataReader.DatumDscrs.IndexOf(dscr) < 0) && 
                        (biasDataReader.DatumDscrs.IndexOf(dscr) < 0) &&
                        (sweepDataReader.DatumDscrs.IndexOf(dscr) < 0)) {
                    nanDscrs.Add(dscr);
                }
            }
            nanDataReader = new NanDataGeneratorSet(nanDscrs);
        }

        /// <summary>
        /// A duplicate descriptor makes Add throw ArgumentException, which is reported as
        /// DuplicateDataNameException carrying the descriptor's name.
        /// </summary>
        private void Collect(DatumDescriptorSet buffer, IChannelDataReader reader) {
            var dscrs = reader.CloneDatumDscrs();
            for (var i = 0; i < dscrs.Count; i++) {
                try {
                    buffer.Add(dscrs[i]);
                } catch (ArgumentException) {
                    throw new DuplicateDataNameException(dscrs[i].Name);
                }
            }
        }

        /// <summary>
        /// Same duplicate handling as the reader overload, applied to the generated NaN
        /// descriptors.
        /// </summary>
        private void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader) {
            var dscrs = reader.CloneDatumDscrs();
            for (var i = 0; i < dscrs.Count; i++) {
                try {
                    buffer.Add(dscrs[i]);
                } catch (ArgumentException) {
                    throw new DuplicateDataNameException(dscrs[i].Name);
                }
            }
        }

        /// <summary>
        /// Reads the secondary sweep's current frequency setup, so the value follows the point
        /// chosen by the latest secSweep.Step call.
        /// </summary>
        private double GetFrequency() {
            var secSweep = sweep.Secondary.Sweep;
            var freqSetup = secSweep.CurrentFrequencySetup;
            return freqSetup.Frequency.Value;
        }

        /// <summary>
        /// Defaults to -3 to 3. When the CMU is the one the primary sweep drives, the sweep's Start
        /// and Stop are used; for example, Start -5 and Stop 5 give -5 to 5.
        /// </summary>
        private QualifiedDoubleRange GetVBiasRange(CmuDescriptor cmuDscr) {
            var min = new QualifiedDouble(-3.0);
            var max = new QualifiedDouble(3.0);
            if (sweep.Primary.CmuSweep.CmuDscr.Equals(cmuDscr)) {
                min = new QualifiedDouble(sweep.Primary.Sweep.Start.Value);
                max = new QualifiedDouble(sweep.Primary.Sweep.Stop.Value);
            }
            return new QualifiedDoubleRange(min, max);
        }

        /// <summary>
        /// Defaults to 0 to 1. When the CMU is the one the secondary sweep drives, the upper bound
        /// becomes its ACLevel, so an ACLevel of 0.25 gives 0 to 0.25.
        /// </summary>
        private QualifiedDoubleRange GetAcLevelRange(CmuDescriptor cmuDscr) {
            var max = new QualifiedDouble(1.0);
            if (sweep.Secondary.Sweep.CmuDscr.Equals(cmuDscr)) {
                max = new QualifiedDouble(sweep.Secondary.Sweep.ACLevel.Value);
            }
            return new QualifiedDoubleRange(new QualifiedDouble(0.0), max);
        }
    }

    /// <summary>
    /// Declares no members of its own; all behavior comes from the base DataModule.
    /// </summary>
    public class DataModule : Library.ServiceInterface.DataModule {
    }
}
