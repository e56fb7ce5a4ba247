/*
 * Runs a measurement that sets up a port, a selector relay, the SPGU and the bias sources,
 * triggers the SPGU, then reads rows of bias and monitor values on a timer and passes each row to
 * SinkData. Data readers are built by SelectData, or lazily from the first bias step when a run
 * starts without a selection. InvokeMeasurement applies setups in a fixed order inside nested
 * try/finally blocks, so teardown and the final SinkData(null) happen even on abort or error.
 * Force polls an AutoResetEvent that a timer callback sets, so the timer thread and the
 * measurement loop share that event.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Nls;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.ObjectModels;
using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    [Guid("1AAEB3F2-3BE6-3643-837A-42C266E5A646")]
    [XmlRoot(Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions", ElementName = "SpguControlSetupFunctionBase")]
    public abstract class SpguControlSetupFunctionBase : MeasurementFunction, ISpguControlSetupFunction
    {
        /// <summary>
        /// These setups belong to this function: the copy constructor clones each one instead of
        /// sharing it.
        /// </summary>
        protected MultiChannelPortSetup port;
        protected MultiChannelBiasSetup bias;
        protected MultiChannelSpguSetup spgu;
        protected SpguControlMonitorSetup monitor;
        protected SelectorSemiconductorRelaySetup selectorRelay;

        /// <summary>
        /// Recreated, not cloned, in the copy constructor and bound to this instance's own spgu.
        /// </summary>
        private SpguInternalTrigger spguTrigger;
        /// <summary>
        /// The three readers stay null until SelectData or SecureDataReaders builds them; GetData
        /// skips any that are still null.
        /// </summary>
        private IChannelDataReader biasDataReader;
        private IChannelDataReader monitorDataReader;
        private NanDataGeneratorSet nanDataReader;
        /// <summary>
        /// Set by the Timing callback and consumed by WaitOne in Force; created signaled.
        /// </summary>
        private AutoResetEvent timingGenerator;

        protected SpguControlSetupFunctionBase(ISetupContext context, MultiChannelPortSetup port, MultiChannelBiasSetup bias, MultiChannelSpguSetup spgu, SpguControlMonitorSetup monitor, SelectorSemiconductorRelaySetup selectorRelay)
            : base(context)
        {
            // Argument checks come first, because each setup is preset with the context as it is
            // stored.
            Throw.ForNullArgs(port, bias, spgu, monitor, selectorRelay);
            (this.port = port).Preset(context);
            (this.bias = bias).Preset(context);
            (this.spgu = spgu).Preset(context);
            // Continuous mode is turned off here because InvokeMeasurement rejects any effective
            // run mode other than Burst or Duration.
            this.spgu.RunControl.DisableContinuous();
            (this.monitor = monitor).Preset(context);
            this.monitor.Associate(this.spgu);
            (this.selectorRelay = selectorRelay).Preset(context);
            this.spguTrigger = new SpguInternalTrigger(context);
            this.spguTrigger.Associate(this.spgu);
            this.biasDataReader = null;
            this.monitorDataReader = null;
            this.nanDataReader = null;
            this.timingGenerator = new AutoResetEvent(true);
        }

        /// <summary>
        /// The monitor is re-associated with the cloned spgu, not the source's. The readers are
        /// reset, so the copy rebuilds them on its next SelectData or run.
        /// </summary>
        protected SpguControlSetupFunctionBase(SpguControlSetupFunctionBase x)
            : base(x)
        {
            this.port = (MultiChannelPortSetup)x.port.Clone();
            this.bias = (MultiChannelBiasSetup)x.bias.Clone();
            this.spgu = (MultiChannelSpguSetup)x.spgu.Clone();
            this.monitor = (SpguControlMonitorSetup)x.monitor.Clone();
            this.monitor.Associate(this.spgu);
            this.selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
            this.spguTrigger = new SpguInternalTrigger(this.Context);
            this.spguTrigger.Associate(this.spgu);
            this.biasDataReader = null;
            this.monitorDataReader = null;
            this.nanDataReader = null;
            this.timingGenerator = new AutoResetEvent(true);
        }

        #region ISpguControlSetupFunction インターフェイス

        Spa.Primitives.ServiceInterface.IMultiChannelPortSetup ISpguControlSetupFunction.Port
        {
            get
            {
                return this.port;
            }
        }

        public MultiChannelPortSetup Port
        {
            get
            {
                return this.port;
            }
        }

        Spa.Primitives.ServiceInterface.IMultiChannelBiasSetup ISpguControlSetupFunction.Bias
        {
            get
            {
                return this.bias;
            }
        }

        public MultiChannelBiasSetup Bias
        {
            get
            {
                return this.bias;
            }
        }

        Spa.Primitives.ServiceInterface.IMultiChannelSpguSetup ISpguControlSetupFunction.Spgu
        {
            get
            {
                return this.spgu;
            }
        }

        public MultiChannelSpguSetup Spgu
        {
            get
            {
                return this.spgu;
            }
        }

        Spa.Primitives.ServiceInterface.ISpguControlMonitorSetup ISpguControlSetupFunction.Monitor
        {
            get
            {
                return this.monitor;
            }
        }

        public SpguControlMonitorSetup Monitor
        {
            get
            {
                return this.monitor;
            }
        }

        Spa.Primitives.ServiceInterface.ISelectorSemiconductorRelaySetup ISpguControlSetupFunction.SelectorRelay
        {
            get
            {
                return this.selectorRelay;
            }
        }

        public SelectorSemiconductorRelaySetup SelectorRelay
        {
            get
            {
                return this.selectorRelay;
            }
        }

        #endregion

        /// <summary>
        /// After the base preset, the private Preset re-presets every setup and the trigger with
        /// this.Context.
        /// </summary>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            this.Preset();
        }

        /// <summary>
        /// Only the bias setup is inspected.
        /// </summary>
        public void InspectSetups()
        {
            this.bias.Inspect();
        }

        /// <summary>
        /// Only the monitor contributes descriptors of available data.
        /// </summary>
        public override DatumDescriptorSet CollectData()
        {
            DatumDescriptorSet dscrs = new DatumDescriptorSet();
            this.monitor.CollectData(dscrs);
            return dscrs;
        }

        public override void SelectData(DatumDescriptorSet selection)
        {
            Verify.NotNull(selection);
            this.CreateDataReaders(selection);
        }

        /// <summary>
        /// Descriptors are gathered in bias, monitor, NaN order, matching the column order of the
        /// rows Force emits. A name repeated across readers raises DuplicateDataNameException.
        /// </summary>
        public override DatumDescriptorSet GetData()
        {
            DatumDescriptorSet dest = new DatumDescriptorSet();
            if (this.biasDataReader != null)
            {
                Collect(dest, this.biasDataReader);
            }
            if (this.monitorDataReader != null)
            {
                Collect(dest, this.monitorDataReader);
            }
            if (this.nanDataReader != null)
            {
                Collect(dest, this.nanDataReader);
            }
            return dest;
        }

        protected override Boolean InvokeMeasurement()
        {
            try
            {
                // If SelectData was never called, readers are built here so that Force has all
                // three.
                this.SecureDataReaders();
                this.AssertNonContinuosRunMode();
                // Instrument errors and the buffer are cleared before any setup is sent.
                this.Context.Cuio.ClearError();
                this.Context.Cuio.ClearBuffer();
                this.port.SetUp();
                // With a retentive bias the port is retained, and the teardown below then neither
                // stops the trigger nor stabilizes the port unless aborting.
                if (this.monitor.BiasRetentive)
                {
                    port.Retain();
                }
                try
                {
                    this.selectorRelay.SetUp();
                    this.selectorRelay.ThrowOnError();
                    this.spgu.SetUp();
                    this.spgu.ThrowOnError();
                    this.spguTrigger.Probe();
                    // Returning here still runs both finally blocks, so the trigger is stopped and
                    // SinkData(null) is issued.
                    if (this.Aborting)
                    {
                        return false;
                    }
                    // Bias setup and the forcing commands are queued; Force flushes the queue
                    // after triggering, and the queue is closed even if setup throws.
                    this.Context.Cuio.OpenQueue();
                    try
                    {
                        this.bias.SetUp();
                        this.bias.ThrowOnError();
                        if (this.Aborting)
                        {
                            return false;
                        }
                        return this.Force();
                    }
                    finally
                    {
                        this.Context.Cuio.CloseQueue();
                    }
                }
                finally
                {
                    // When aborting with a non-retentive bias, Stop is called twice.
                    if (this.Aborting)
                    {
                        this.spguTrigger.Stop();
                    }
                    if (!this.monitor.BiasRetentive)
                    {
                        this.spguTrigger.Stop();
                        this.port.Stabilize();
                    }
                }
            }
            finally
            {
                // SinkData(null) follows every run, including aborted or failed ones, after any
                // rows that Force passed on.
                this.SinkData(null);
            }
        }

        /// <summary>
        /// Left empty: aborts are noticed by the Aborting checks in InvokeMeasurement and Force.
        /// </summary>
        protected override void AbortMeasurement()
        {
        }

        private void Preset()
        {
            this.port.Preset(this.Context);
            this.bias.Preset(this.Context);
            this.spgu.Preset(this.Context);
            this.monitor.Preset(this.Context);
            this.selectorRelay.Preset(this.Context);
            this.spguTrigger.Preset(this.Context);
        }

        private Boolean Force()
        {
            // biasIndex, monitorIndex and nanIndex are offsets into a single datum row, laid out as
            // bias values, then monitor values, then NaN fillers. For example, with 2 bias, 3
            // monitor and 1 NaN datum, the offsets are biasIndex=0, monitorIndex=2 and nanIndex=5
            // for a row of 6.
            Int32 biasIndex = 0;
            Int32 monitorIndex = biasIndex + this.biasDataReader.DatumDscrs.Count;
            Int32 nanIndex = monitorIndex + this.monitorDataReader.DatumDscrs.Count;
            // One array is refilled and passed to SinkData for every row.
            IQualifiedDouble[] datum = new IQualifiedDouble[(this.biasDataReader.DatumDscrs.Count + this.monitorDataReader.DatumDscrs.Count) + this.nanDataReader.DatumDscrs.Count];
            // Flushing the queue right after the trigger sends the queued bias commands. Setting
            // the event makes the first pass read a row at once.
            this.spguTrigger.Trigger();
            this.Context.Cuio.FlushQueue();
            this.timingGenerator.Set();
            // The timer fires immediately and then once per GetInterval; each tick only sets the
            // event.
            Timer timer = new Timer(this.Timing, null, TimeSpan.Zero, this.GetInterval());
            try
            {
                this.monitorDataReader.ClearDataEnded();
                Boolean last = false;
                // The loop ends on abort or error, on a negative read result, or one pass after
                // the trigger stops retaining. That extra pass reads a final row only if the event
                // is already signaled.
                while (true)
                {
                    if (this.Aborting || this.ErrorAsserted)
                    {
                        break;
                    }
                    // The zero timeout makes this a non-blocking check, so the loop keeps spinning
                    // between ticks.
                    if (this.timingGenerator.WaitOne(TimeSpan.Zero, false))
                    {
                        if (this.biasDataReader.Read(1, datum, biasIndex) < 0)
                        {
                            break;
                        }
                        if (this.monitorDataReader.Read(1, datum, monitorIndex) < 0)
                        {
                            break;
                        }
                        this.nanDataReader.Read(datum, nanIndex);
                        this.SinkData(datum);
                    }
                    if (last)
                    {
                        break;
                    }
                    last = !this.spguTrigger.Retaining;
                }
                // Ending because of an error or a negative read still returns true unless
                // aborting.
                return !this.Aborting;
            }
            finally
            {
                timer.Dispose();
            }
        }

        private void Timing(Object state)
        {
            this.timingGenerator.Set();
        }

        /// <summary>
        /// Takes one hundredth of the SPGU duration and converts it to whole milliseconds, treating
        /// the duration as seconds, with a 1 ms floor. For example, 2.0 gives 20 ms; 0.05 gives
        /// 0.5, which truncates to 0 and becomes 1 ms.
        /// </summary>
        private TimeSpan GetInterval()
        {
            Double duration = this.spgu.GetDuration();
            Int32 milliseconds = (Int32)(duration / 100.0 / 0.001);
            return TimeSpan.FromMilliseconds(milliseconds == 0 ? 1 : milliseconds);
        }

        private void SecureDataReaders()
        {
            if (this.biasDataReader == null || this.monitorDataReader == null || this.nanDataReader == null)
            {
                DatumDescriptorSet selection = new DatumDescriptorSet();
                // The default selection is whatever the first bias sequence step collects.
                this.bias.Sequence[0].CollectData(selection);
                this.CreateDataReaders(selection);
            }
        }

        private void CreateDataReaders(DatumDescriptorSet selection)
        {
            // The source range is confined before the bias reader is selected.
            this.bias.ConfineSourceRange();
            this.biasDataReader = this.bias.SelectData(selection);
            this.monitorDataReader = this.monitor.CreateDataReader(selection);
            // NaN fillers cover selected descriptors that neither reader provides. For example,
            // selecting A, B and C when bias provides A and monitor provides B leaves C as a NaN
            // column.
            DatumDescriptorSet nan = new DatumDescriptorSet();
            for (Int32 i = 0; i < selection.Count; i++)
            {
                DatumDescriptor dscr = selection[i];
                if (this.biasDataReader.DatumDscrs.IndexOf(dscr) < 0 && this.monitorDataReader.DatumDscrs.IndexOf(dscr) < 0)
                {
                    nan.Add(dscr);
                }
            }
            this.nanDataReader = new NanDataGeneratorSet(nan);
        }

        /// <summary>
        /// The ArgumentException from Add on a repeated descriptor is turned into
        /// DuplicateDataNameException carrying that descriptor's name. The overload below does the
        /// same for the NaN generator set.
        /// </summary>
        private static void Collect(DatumDescriptorSet buffer, IChannelDataReader reader)
        {
            DatumDescriptorSet src = reader.CloneDatumDscrs();
            for (Int32 i = 0; i < src.Count; i++)
            {
                try
                {
                    buffer.Add(src[i]);
                }
                catch (ArgumentException)
                {
                    throw new DuplicateDataNameException(src[i].Name);
                }
            }
        }

        private static void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader)
        {
            DatumDescriptorSet src = reader.CloneDatumDscrs();
            for (Int32 i = 0; i < src.Count; i++)
            {
                try
                {
                    buffer.Add(src[i]);
                }
                catch (ArgumentException)
                {
                    throw new DuplicateDataNameException(src[i].Name);
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException unless the effective run mode is Burst or Duration.
        /// </summary>
        private void AssertNonContinuosRunMode()
        {
            if (this.spgu.RunControl.Effective != this.spgu.RunControl.Burst && this.spgu.RunControl.Effective != this.spgu.RunControl.Duration)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
