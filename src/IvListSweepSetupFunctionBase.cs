/*
 * Runs a list-sweep current-voltage measurement built from a fixed set of setup objects: port,
 * sweep, bias, pulse, monitor, timing, ADC, wait, SPGU and selector relay. Before any instrument
 * traffic, SwitchMonitorMode picks pulsed or compliance mode, and IsPulsed reads that mode
 * throughout the run. InvokeMeasurement configures each setup in a fixed order, opens the command
 * queue, and hands control to Feed or StepAndFeed. Those two enqueue the per-step commands and
 * read the results back into one row buffer. CreateDataReaders splits the selected data
 * descriptors among the monitor, sweep and bias readers, and a NaN generator takes whatever no
 * reader claims. GetData later reports the descriptors in that same reader order.
 */
using System;
using System.Xml.Serialization;

using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;

using IQualifiedDouble = Agilent.B1500.DataModels.IQualifiedDouble;
using QualifiedDouble = Agilent.B1500.DataModels.QualifiedDouble;
using InvalidValidityQualifier = Agilent.B1500.DataModels.InvalidValidityQualifier;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    /// <summary>List Sweep Setup function type.</summary>
    [XmlRoot("IvListSweepSetupFunctionBase", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [System.Runtime.InteropServices.Guid("BFD4B3D2-B91F-4c8e-B90A-77D0A2A50D9C")]
    public abstract class IvListSweepSetupFunctionBase : MeasurementFunction, IIvListSweepSetupFunction {
        /// <summary>Feeding timeout [ms].</summary>
        private const int feedTimeout = 1500;
        /// <summary>MCPORT setup.</summary>
        protected MultiChannelPortSetup port;
        /// <summary>IVLSVSRC setup.</summary>
        protected IvListSweepSourceSetup sweep;
        /// <summary>MBIAS setup.</summary>
        protected MultiChannelBiasSetup bias;
        /// <summary>PLSPER setup.</summary>
        protected MultiChannelIvPulseSetup pulse;
        /// <summary>IVM setup.</summary>
        protected IvListSweepMonitorSetup monitor;
        /// <summary>EPT setup.</summary>
        protected IvListSweepTimingSetup timing;
        /// <summary>AIT setup.</summary>
        protected AdcSetup adc;
        /// <summary>WT setup.</summary>
        protected WaitTimeSetup wait;
        /// <summary>SPGU setup.</summary>
        protected MultiChannelSpguSetup spgu;
        /// <summary>Internal trigger terminal function.</summary>
        protected SpguInternalTrigger spguTrigger;
        /// <summary>SEMIRLY setup.</summary>
        protected SelectorSemiconductorRelaySetup selectorRelay;
        /// <summary>Internal trigger terminal function.</summary>
        private InternalTrigger trigger;
        /// <summary>Reader for the sweep data.</summary>
        private IChannelDataReader sweepDataReader;
        /// <summary>Reader for the bias data.</summary>
        private IChannelDataReader biasDataReader;
        /// <summary>Reader for the monitor data.</summary>
        private IChannelDataReader monitorDataReader;
        /// <summary>Reader for the default NaN data.</summary>
        private NanDataGeneratorSet nanDataReader;
        /// <summary>Constructs a List Sweep Setup function that is initialized by each setup of the supplied set.</summary>
        /// <param Name="context">Setup context.</param>
        /// <param Name="port">MCPORT setup.</param>
        /// <param Name="sweep">IVLSVSRC setup.</param>
        /// <param Name="bias">MBIAS setup.</param>
        /// <param Name="pulse">PLSPER setup.</param>
        /// <param Name="monitor">IVM setup.</param>
        /// <param Name="timing">EPT setup.</param>
        /// <param Name="adc">AIT setup.</param>
        /// <param Name="wait">WT setup.</param>
        /// <param Name="spgu">SPGU setup.</param>
        /// <param Name="selectorRelay">SEMIRLY setup.</param>
        protected IvListSweepSetupFunctionBase(
            ISetupContext context,
            MultiChannelPortSetup port,
            IvListSweepSourceSetup sweep,
            MultiChannelBiasSetup bias,
            MultiChannelIvPulseSetup pulse,
            IvListSweepMonitorSetup monitor,
            IvListSweepTimingSetup timing,
            AdcSetup adc,
            WaitTimeSetup wait,
            MultiChannelSpguSetup spgu,
            SelectorSemiconductorRelaySetup selectorRelay
        ) : base(context) {
            // Rejects a null setup before any of them is stored or preset, so every later method
            // can dereference the fields without null checks.
            Throw.ForNullArgs(port, sweep, bias, pulse, monitor, timing, adc, wait, spgu, selectorRelay);
            (this.port = port).Preset(context);
            (this.sweep = sweep).Preset(context);
            (this.bias = bias).Preset(context);
            (this.pulse = pulse).Preset(context);
            // The preset pulse period is replaced at once by a NaN value that carries an
            // InvalidValidityQualifier, so the period starts out marked invalid rather than
            // holding a preset number.
            this.pulse.Period = new QualifiedDouble(double.NaN, int.MaxValue, double.MaxValue, new InvalidValidityQualifier());
            (this.monitor = monitor).Preset(context);
            (this.timing = timing).Preset(context);
            (this.adc = adc).Preset(context);
            (this.wait = wait).Preset(context);
            (this.spgu = spgu).Preset(context);
            (this.selectorRelay = selectorRelay).Preset(context);
            // The SPGU trigger is bound to this function's own spgu setup. The clone constructor
            // repeats this binding against the cloned spgu.
            spguTrigger = new SpguInternalTrigger(context);
            spguTrigger.Associate(this.spgu);
            // The plain internal trigger is used only for Abort calls and Preset. Step triggers
            // are built through the static InternalTrigger.CreateCommand.
            trigger = new InternalTrigger(context);
            // Readers stay null until SelectData or SecureDataReaders builds them from a
            // descriptor selection.
            sweepDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }
        /// <summary>Clone constructor.</summary>
        /// <param Name="x">Function from which these attributes is cloned.</param>
        protected IvListSweepSetupFunctionBase(IvListSweepSetupFunctionBase x) : base(x) {
            // Each setup is deep-cloned through its own Clone, so the copy can be changed without
            // touching the source function.
            port = (MultiChannelPortSetup)x.port.Clone();
            sweep = (IvListSweepSourceSetup)x.sweep.Clone();
            bias = (MultiChannelBiasSetup)x.bias.Clone();
            pulse = (MultiChannelIvPulseSetup)x.pulse.Clone();
            monitor = (IvListSweepMonitorSetup)x.monitor.Clone();
            timing = (IvListSweepTimingSetup)x.timing.Clone();
            adc = (AdcSetup)x.adc.Clone();
            wait = (WaitTimeSetup)x.wait.Clone();
            selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
            spgu = (MultiChannelSpguSetup)x.spgu.Clone();
            // Triggers are created fresh against the clone's context instead of being copied, and
            // the new SPGU trigger is associated with the cloned spgu. The readers are reset, so
            // the clone rebuilds them from its own selection.
            spguTrigger = new SpguInternalTrigger(Context);
            spguTrigger.Associate(spgu);
            trigger = new InternalTrigger(base.Context);
            sweepDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }
        /// <summary>Gets the MCPORT setup.</summary>
        [XmlIgnore]
        IMultiChannelPortSetup IIvListSweepSetupFunction.Port {
            get { return port; }
        }
        /// <summary>Gets the MCPORT setup.</summary>
        [XmlIgnore]
        public MultiChannelPortSetup Port {
            get { return port; }
        }
        /// <summary>Gets the IVLSVSRC setup.</summary>
        [XmlIgnore]
        IIvListSweepSourceSetup IIvListSweepSetupFunction.Sweep {
            get { return sweep; }
        }
        /// <summary>Gets the IVLSVSRC setup.</summary>
        [XmlIgnore]
        public IvListSweepSourceSetup Sweep {
            get { return sweep; }
        }
        /// <summary>Gets the MBIAS setup.</summary>
        [XmlIgnore]
        IMultiChannelBiasSetup IIvListSweepSetupFunction.Bias {
            get { return bias; }
        }
        /// <summary>Gets the MBIAS setup.</summary>
        [XmlIgnore]
        public MultiChannelBiasSetup Bias {
            get { return bias; }
        }
        /// <summary>Gets the PLSPER setup.</summary>
        [XmlIgnore]
        IMultiChannelIvPulseSetup IIvListSweepSetupFunction.Pulse {
            get { return pulse; }
        }
        /// <summary>Gets the PLSPER setup.</summary>
        [XmlIgnore]
        public MultiChannelIvPulseSetup Pulse {
            get { return pulse; }
        }
        /// <summary>Gets the IVM setup.</summary>
        [XmlIgnore]
        IIvListSweepMonitorSetup IIvListSweepSetupFunction.Monitor {
            get { return monitor; }
        }
        /// <summary>Gets the IVM setup.</summary>
        [XmlIgnore]
        public IvListSweepMonitorSetup Monitor {
            get { return monitor; }
        }
        /// <summary>Gets the EPT setup.</summary>
        [XmlIgnore]
        IIvListSweepTimingSetup IIvListSweepSetupFunction.Timing {
            get { return timing; }
        }
        /// <summary>Gets the EPT setup.</summary>
        [XmlIgnore]
        public IvListSweepTimingSetup Timing {
            get { return timing; }
        }
        /// <summary>Gets the AIT setup.</summary>
        [XmlIgnore]
        IAdcSetup IIvListSweepSetupFunction.Adc {
            get { return adc; }
        }
        /// <summary>Gets the AIT setup.</summary>
        [XmlIgnore]
        public AdcSetup Adc {
            get { return adc; }
        }
        /// <summary>Gets the WT setup.</summary>
        [XmlIgnore]
        IWaitTimeSetup IIvListSweepSetupFunction.Wait {
            get { return wait; }
        }
        /// <summary>Gets the WT setup.</summary>
        [XmlIgnore]
        public WaitTimeSetup Wait {
            get { return wait; }
        }
        /// <summary>Gets the SEMIRLY setup.</summary>
        [XmlIgnore]
        ISelectorSemiconductorRelaySetup IIvListSweepSetupFunction.SelectorRelay {
            get { return selectorRelay; }
        }
        /// <summary>Gets the SEMIRLY setup.</summary>
        [XmlIgnore]
        public SelectorSemiconductorRelaySetup SelectorRelay {
            get { return selectorRelay; }
        }
        /// <summary>Gets the SPGU setup.</summary>
        [XmlIgnore]
        IMultiChannelSpguSetup IIvListSweepSetupFunction.Spgu {
            get { return spgu; }
        }
        /// <summary>Gets the SPGU setup.</summary>
        [XmlIgnore]
        public MultiChannelSpguSetup Spgu {
            get { return spgu; }
        }
        /// <summary>Presets the measurement function.</summary>
        /// <param Name="context">Setup context.</param>
        public override void Preset(ISetupContext context) {
            // The base preset runs first, and then every owned setup and both triggers are preset
            // with the current Context.
            base.Preset(context);
            Preset();
        }
        public void InspectSetups() {
            // Only the sweep, bias and timing setups are inspected here. The pulse setup is
            // inspected separately through the SmuPulse inspectors inside InvokeMeasurement, and
            // only in pulsed mode.
            sweep.Inspect();
            bias.Inspect();
            timing.Inspect();
        }
        /// <summary>Provides the combined set of the data descriptors acquired by these setups.</summary>
        /// <returns>Descriptor set of the data to be acquired.</returns>
        public override DatumDescriptorSet CollectData() {
            // The sweep and bias add their acquirable data, and the monitor adds only its
            // time-stamp data, all into one fresh set.
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            sweep.CollectData(buffer);
            bias.CollectData(buffer);
            monitor.CollectTimeStampData(buffer);
            return buffer;
        }
        /// <summary>Sets up a receptacle of the data to be selected.</summary>
        /// <param Name="selection">Buffer for the data to be selected.</param>
        public override void SelectData(DatumDescriptorSet selection) {
            // A null selection is rejected before the readers are rebuilt, so the previous readers
            // are kept.
            Verify.NotNull(selection);
            CreateDataReaders(selection);
        }
        /// <summary>Gets acquired data.</summary>
        /// <returns>The combined descriptor sets of the incorporated setups.</returns>
        public override DatumDescriptorSet GetData() {
            // Safety net in case GetData is called w/o InvokeMeasurement being called.
            SecureDataReaders();

            // Readers are collected in the order sweep, bias, monitor, NaN. This matches the
            // column layout that Feed and StepAndFeed write into stepData, so a descriptor's
            // position here is also its index in each sunk row.
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            if (sweepDataReader != null) Collect(buffer, sweepDataReader);
            if (biasDataReader != null) Collect(buffer, biasDataReader);
            if (monitorDataReader != null) Collect(buffer, monitorDataReader);
            if (nanDataReader != null) Collect(buffer, nanDataReader);
            return buffer;
        }
        /// <summary>Gets the number of secondary sweep indices.</summary>
        public override int Var2Count {
            // Returns 0 when no secondary sweep is enabled, otherwise the secondary point count,
            // for example 5 for a five-point secondary list.
            get { return (sweep.Secondary.Sweep.Enabled) ? sweep.Secondary.Sweep.Count : 0; }
        }
        /// <summary>Invokes the measurement.</summary>
        /// <returns>True if the measurement is aborted.</returns>
        protected override bool InvokeMeasurement() {
            try {
                // With a secondary sweep enabled, the primary list is repeated once per secondary
                // point through StepAndFeed; otherwise Feed runs the primary list once.
                FeedingMethod FeedingMethod = (sweep.Secondary.Sweep.Enabled) ? new FeedingMethod(StepAndFeed) : new FeedingMethod(Feed);
                // The readers must exist before feeding, because Feed and StepAndFeed size their
                // row buffer from the readers' descriptor counts.
                SecureDataReaders();
                // The mode has to be decided here, before the first IsPulsed call, because timing,
                // pulse setup, bias ordering and step commands all branch on it.
                SwitchMonitorMode();

                Context.Cuio.ClearError();
                Context.Cuio.ClearBuffer();
                port.SetUp();
                // With a bias-retentive primary sweep the port is retained, and the cleanup below
                // then skips stopping the SPGU and stabilizing the port.
                if (sweep.Primary.BiasRetentive) port.Retain();
                try {
                    Context.Cuio.Write(new Wncc());     // Standby
                    // order is the starting output-order index. In pulsed mode bias.SetUp advances
                    // it, and the feeding method receives the result as outputOrder.
                    int order = 1;
                    selectorRelay.SetUp();
                    selectorRelay.ThrowOnError();
                    sweep.SetUp();
                    sweep.ThrowOnError();
                    // timing.Pulsed and its association with the pulse setup must be set before
                    // timing.SetUp, so the timing commands reflect the chosen mode.
                    timing.Pulsed = IsPulsed();
                    timing.Associate(pulse);
                    timing.SetUp();
                    timing.ThrowOnError();
                    wait.SetUp();
                    wait.ThrowOnError();
                    adc.SetUp();
                    adc.ThrowOnError();
                    // Pulse setup and the aperture and peak timing inspections run only in pulsed
                    // mode. The aperture check receives the high-speed ADC settings from adc.
                    if (IsPulsed()) {
                        pulse.SetUp();
                        SmuPulseApertureTimingInspector.Inspect(Context, adc.HsAdc, pulse);
                        SmuPulsePeakTimingInspector.Inspect(Context, pulse);
                        pulse.ThrowOnError();
                    }
                    monitor.SetUp();
                    monitor.ThrowOnError();
                    spgu.SetUp();
                    spgu.ThrowOnError();
                    // An abort requested during setup returns false here, before the queue is
                    // opened, and the finally blocks still run.
                    spguTrigger.Probe();
                    if (Aborting) return false;
                    // Bias setup and all feeding commands go through the queue opened here. The
                    // finally block always closes it, including on exceptions and early returns.
                    Context.Cuio.OpenQueue();
                    try {
                        if (IsPulsed()) {
                            // In pulsed mode the bias channels are set for sequential sourcing
                            // starting at order, and the returned index continues the numbering
                            // for the sweep steps.
                            order = bias.SetUp(order);    // Setting for the sequential sourcing in the descending order
                        } else {
                            bias.SetUp();
                        }
                        bias.ThrowOnError();
                        if (Aborting) return false;
                        // The result is passed straight through: false when an abort was observed
                        // while reading, and true on normal completion or when an error was
                        // asserted during a read timeout.
                        return FeedingMethod(order);
                    } finally {
                        Context.Cuio.CloseQueue();
                    }
                } finally {
                    // Cleanup runs after any exit. An asserted error aborts the internal trigger,
                    // an abort stops the SPGU, and without bias retention the SPGU is stopped and
                    // the port stabilized.
                    if (ErrorAsserted) trigger.Abort();
                    if (Aborting) spguTrigger.Stop();
                    if (!sweep.Primary.BiasRetentive) {
                        spguTrigger.Stop();
                        port.Stabilize();
                    }
                }
            } finally {
                // SinkData is called with null on every exit path, whether a normal return, an
                // early abort return or an exception.
                SinkData(null);
            }
        }
        /// <summary>Abort the measurement.</summary>
        protected override void AbortMeasurement() {
            // Aborting cancels through the internal trigger only. The feeding loops also poll
            // Aborting and call the same Abort themselves.
            trigger.Abort();
        }
        /// <summary>Gets the error codes to be masked.</summary>
        /// <returns>The error codes to be masked.</returns>
        protected override ErrorCode[] GetErrorMask() {
            return new ErrorCode[] { new ErrorCode(227) /*A-CHANNEL MODULE HAS STOPPED MEASUREMENT.*/ };
        }
        /// <summary>Presets the setups.</summary>
        private void Preset() {
            // Presets all ten setups plus both triggers. The public override reaches this after
            // the base preset.
            port.Preset(Context);
            sweep.Preset(Context);
            bias.Preset(Context);
            pulse.Preset(Context);
            monitor.Preset(Context);
            timing.Preset(Context);
            adc.Preset(Context);
            wait.Preset(Context);
            spgu.Preset(Context);
            selectorRelay.Preset(Context);
            trigger.Preset(Context);
            spguTrigger.Preset(Context);
        }
        /// <summary>Feeds the IviV measurement.</summary>
        /// <param Name="outputOrder">Start index for the output order value.</param>
        /// <returns>Whether the feeding is succeeded or not.</returns>
        private bool Feed(int outputOrder) {
            // Each row holds sweep columns first, then bias, monitor and NaN columns. For example,
            // with 2 sweep, 1 bias, 3 monitor and 1 NaN descriptor, the bases are 0, 2 and 3, the
            // NaN columns start at 6, and the row length is 7.
            int sweepDataBase = 0;
            int biasDataBase = sweepDataBase + sweepDataReader.DatumDscrs.Count;
            int monitorDataBase = biasDataBase + biasDataReader.DatumDscrs.Count;
            // One buffer is reused for every row, so SinkData receives the same array each time
            // with its contents overwritten.
            IQualifiedDouble[] stepData = new IQualifiedDouble[sweepDataReader.DatumDscrs.Count
                + biasDataReader.DatumDscrs.Count
                + monitorDataReader.DatumDscrs.Count
                + nanDataReader.DatumDscrs.Count
            ];
            // The SPGU is triggered once, before any sweep step is queued.
            spguTrigger.Trigger();
            // For every primary point the queue gets that point's source commands (with the output
            // order in pulsed mode), its timing step, and one internal trigger command.
            ArrayList cmds = new ArrayList();
            for (int i = 0; i < sweep.Primary.Count; i++) {
                if (IsPulsed()) {
                    cmds.AddRange(sweep.Primary.Step(i, outputOrder));
                } else {
                    cmds.AddRange(sweep.Primary.Step(i));
                }
                cmds.Add(timing.Step(i));
                cmds.Add(InternalTrigger.CreateCommand());
            }
            // All step commands are enqueued in a single call. FlushQueue below then sends the
            // whole batch, including any set-down done in between.
            Context.Cuio.Enqueue((ICommand[])cmds.ToArray(typeof(ICommand)));
            Context.Cuio.ClearBuffer();
            // The SPGU and port are set down only when neither the primary bias nor the SPGU
            // trigger is retentive, and this happens before the flush while the queue is still
            // open.
            if (!sweep.Primary.BiasRetentive && !spguTrigger.Retentive) {
                spguTrigger.SetDown();
                port.SetDown();
            }
            Context.Cuio.FlushQueue();
            // Each primary step resets the end flags and then reads rows until any reader returns
            // a negative count, which ends that step.
            for (int i = 0; i < sweep.Primary.Count; i++) {
                monitorDataReader.ClearDataEnded();
                sweepDataReader.ClearDataEnded();
                biasDataReader.ClearDataEnded();
                while (true) {
                    try {
                        // The monitor is read first, then sweep and bias, and each reader writes
                        // at its own base offset in stepData.
                        if (monitorDataReader.Read(feedTimeout, stepData, monitorDataBase) < 0) break;
                        if (sweepDataReader.Read(feedTimeout, stepData, sweepDataBase) < 0) break;
                        if (biasDataReader.Read(feedTimeout, stepData, biasDataBase) < 0) break;
                        // The NaN columns are filled just after the monitor columns, which is the
                        // last block in the row.
                        nanDataReader.Read(stepData, monitorDataBase + monitorDataReader.DatumDscrs.Count);
                        SinkData(stepData);
                    } catch (TimeoutException) {
                        // On a read timeout the step ends if any reader has already seen its data
                        // end. An asserted error ends feeding with true, and otherwise the read is
                        // retried.
                        if (monitorDataReader.DataEnded || sweepDataReader.DataEnded || biasDataReader.DataEnded) break;
                        // This return skips WaitForSpguCompletion.
                        if (ErrorAsserted) return true;
                    }
                    // An abort is checked after every row or timeout. The trigger is aborted and
                    // false is returned without waiting for the SPGU.
                    if (Aborting) {
                        trigger.Abort();
                        return false;
                    }
                }
            }
            // If the SPGU trigger is operative, this waits for the SPGU before reporting success.
            if (spguTrigger.Operative) WaitForSpguCompletion();
            return true;
        }
        /// <summary>Steps and feeds the IviV measurement.</summary>
        /// <param Name="outputOrder">Start index for the output order value.</param>
        /// <returns>Whether the stepping and feeding are succeeded or not.</returns>
        private bool StepAndFeed(int outputOrder) {
            int sweepDataBase = 0;
            int biasDataBase = sweepDataBase + sweepDataReader.DatumDscrs.Count;
            int monitorDataBase = biasDataBase + biasDataReader.DatumDscrs.Count;
            IQualifiedDouble[] stepData = new IQualifiedDouble[sweepDataReader.DatumDscrs.Count
                + biasDataReader.DatumDscrs.Count
                + monitorDataReader.DatumDscrs.Count
                + nanDataReader.DatumDscrs.Count
            ];
            // The row layout and read loop are the same as in Feed. The difference is the outer
            // loop over secondary points, each of which replays the full primary list.
            SmuSecondaryListSweepSetup secondary = sweep.Secondary.Sweep;
            // outputIndex carries the pulsed output order across secondary points. secondary.Step
            // returns the next index, and the primary steps of that point use it.
            int outputIndex = outputOrder;
            // The outer loop stops early once an error is asserted, and then falls through to the
            // normal true return.
            for (int x2i = 0, count2 = secondary.Count; x2i < count2 && !ErrorAsserted; x2i++) {
                monitorDataReader.ClearDataEnded();
                sweepDataReader.ClearDataEnded();
                biasDataReader.ClearDataEnded();
                if (IsPulsed()) {
                    outputIndex = secondary.Step(x2i, outputIndex);
                } else {
                    secondary.Step(x2i);
                }
                // The SPGU is triggered only once, on the first secondary point.
                if (x2i == 0) spguTrigger.Trigger();

                ArrayList cmds = new ArrayList();
                for (int x1i = 0; x1i < sweep.Primary.Count; x1i++) {
                    if (IsPulsed()) {
                        cmds.AddRange(sweep.Primary.Step(x1i, outputIndex));
                    } else {
                        cmds.AddRange(sweep.Primary.Step(x1i));
                    }
                    cmds.Add(timing.Step(x1i));
                    cmds.Add(InternalTrigger.CreateCommand());
                }
                Context.Cuio.Enqueue((ICommand[])cmds.ToArray(typeof(ICommand)));
                Context.Cuio.ClearBuffer();
                // Set-down happens only on the last secondary point, and under the same retention
                // conditions as Feed. Earlier points keep the port and SPGU up for the next
                // repetition.
                if (x2i == count2 - 1 && !sweep.Primary.BiasRetentive && !spguTrigger.Retentive) {
                    spguTrigger.SetDown();
                    port.SetDown();
                }
                Context.Cuio.FlushQueue();
                // Rows are read per primary point exactly as in Feed, so a secondary sweep of N
                // points over M primary points produces N×M read phases.
                for (int x1i = 0; x1i < sweep.Primary.Count; x1i++) {
                    monitorDataReader.ClearDataEnded();
                    sweepDataReader.ClearDataEnded();
                    biasDataReader.ClearDataEnded();
                    while (true) {
                        try {
                            if (monitorDataReader.Read(feedTimeout, stepData, monitorDataBase) < 0) break;
                            if (sweepDataReader.Read(feedTimeout, stepData, sweepDataBase) < 0) break;
                            if (biasDataReader.Read(feedTimeout, stepData, biasDataBase) < 0) break;
                            nanDataReader.Read(stepData, monitorDataBase + monitorDataReader.DatumDscrs.Count);
                            SinkData(stepData);
                        } catch (TimeoutException) {
                            if (monitorDataReader.DataEnded || sweepDataReader.DataEnded || biasDataReader.DataEnded) break;
                            if (ErrorAsserted) return true;
                        }
                        if (Aborting) {
                            trigger.Abort();
                            return false;
                        }
                    }
                }
            }
            if (spguTrigger.Operative) WaitForSpguCompletion();
            return true;
        }

        /// <summary>
        /// Polls WaitForIssue in 100 ms slices until it reports true or an abort or error is
        /// raised.
        /// </summary>
        private void WaitForSpguCompletion() {
            while (!Aborting && !ErrorAsserted && !Context.Cuio.WaitForIssue(TimeSpan.FromMilliseconds(100))) ;
            // With a retentive SPGU trigger it then loops while Retaining is true. An abort leaves
            // the loop and an error returns; both have the same effect here.
            if (spguTrigger.Retentive) {
                while (true) {
                    if (Aborting) break;
                    if (ErrorAsserted) return;
                    if (spguTrigger.Retaining) continue;
                    break;
                }
            }
        }
        /// <summary>Secures data readers in order to provide safety to GetData when it is called w/o InvokeMeasurememnt being called.</summary>
        private void SecureDataReaders() {
            // If any reader is missing, all of them are rebuilt from the primary sweep's
            // first-sweep data instead of a caller selection. SelectData is the normal path.
            if ((sweepDataReader == null) || (biasDataReader == null) || (monitorDataReader == null) || (nanDataReader == null)) {
                DatumDescriptorSet buffer = new DatumDescriptorSet();
                sweep.Primary.CollectFirstSweepData(buffer);
                CreateDataReaders(buffer);
            }
        }

        /// <summary>Creates data readers.</summary>
        /// <param Name="selection">Descriptor set that lists the data to be read.</param>
        private void CreateDataReaders(DatumDescriptorSet selection) {
            // Source ranges are confined before the readers are built from these setups.
            sweep.ConfineSourceRange();
            bias.ConfineSourceRange();
            // The monitor picks first from the full selection, and its descriptors are removed
            // from the copy handed to the sweep and bias.
            monitorDataReader = monitor.SelectData(selection);
            // The selection is cloned so that Remove does not alter the caller's set.
            DatumDescriptorSet remainder = selection.Clone();
            remainder.Remove(monitorDataReader.DatumDscrs);
            sweepDataReader = sweep.SelectData(remainder);
            // Sweep and bias both select from the same remainder set.
            biasDataReader = bias.SelectData(remainder);
            DatumDescriptorSet bufferDscrs = new DatumDescriptorSet();
            // Any selected descriptor that no reader claimed goes to the NaN generator. For
            // example, if 4 names are selected and the readers claim 3, the NaN reader gets the
            // fourth.
            for (int i = 0; i < selection.Count; i++) {
                DatumDescriptor dscr = selection[i];
                if (monitorDataReader.DatumDscrs.IndexOf(dscr) >= 0) continue;
                if (biasDataReader.DatumDscrs.IndexOf(dscr) >= 0) continue;
                if (sweepDataReader.DatumDscrs.IndexOf(dscr) >= 0) continue;
                bufferDscrs.Add(dscr);
            }
            nanDataReader = new NanDataGeneratorSet(bufferDscrs);
        }

        /// <summary>
        /// Adds clones of the reader's descriptors. A name already in the buffer makes Add throw
        /// ArgumentException, which is rethrown as DuplicateDataNameException carrying that name.
        /// </summary>
        private void Collect(DatumDescriptorSet buffer, IChannelDataReader reader) {
            DatumDescriptorSet clone = reader.CloneDatumDscrs();
            for (int i = 0; i < clone.Count; i++) {
                try {
                    buffer.Add(clone[i]);
                } catch (ArgumentException) {
                    throw new DuplicateDataNameException(clone[i].Name);
                }
            }
        }
        /// <summary>
        /// Same duplicate handling as above, for the NaN generator set.
        /// </summary>
        private void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader) {
            DatumDescriptorSet clone = reader.CloneDatumDscrs();
            for (int i = 0; i < clone.Count; i++) {
                try {
                    buffer.Add(clone[i]);
                } catch (ArgumentException) {
                    throw new DuplicateDataNameException(clone[i].Name);
                }
            }
        }

        /// <summary>Switches the monitor mode.</summary>
        protected IvListSweepMonitorSetup.Modes SwitchMonitorMode() {
            // Pulsed mode is chosen if the primary sweep is in-pulse sourced, if an enabled
            // secondary sweep is pulsed, or if any SMU bias in the sequence is multi-channel
            // pulsed. Otherwise the monitor uses compliance mode.
            if (sweep.Primary.InPulseSourced) return monitor.Mode = IvListSweepMonitorSetup.Modes.Pulsed;
            if (sweep.Secondary.Sweep.Enabled && sweep.Secondary.Sweep.Pulsed) return monitor.Mode = IvListSweepMonitorSetup.Modes.Pulsed;
            // Only SmuIvBiasSetup entries are checked. Other bias kinds in the sequence never
            // select pulsed mode.
            BiasSetupSequence biases = bias.Sequence;
            for (int i = 0; i < biases.Count; i++) {
                if (biases[i] is SmuIvBiasSetup smuBias)
                    if (smuBias.Bias.MultiChannelPulsed) return monitor.Mode = IvListSweepMonitorSetup.Modes.Pulsed;
            }
            return monitor.Mode = IvListSweepMonitorSetup.Modes.Compliance;
        }

        /// <summary>Gets whether the monitor is in the pulsed mode.</summary>
        private bool IsPulsed() {
            // Reflects only the last SwitchMonitorMode result, so it is meaningful only after that
            // call in InvokeMeasurement.
            return (monitor.Mode == IvListSweepMonitorSetup.Modes.Pulsed);
        }

        /// <summary>
        /// Shared signature of Feed and StepAndFeed. outputOrder is the starting output-order
        /// index, and the returned value becomes InvokeMeasurement's result.
        /// </summary>
        private delegate bool FeedingMethod(int outputOrder);
    }
}
