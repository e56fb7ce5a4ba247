/*
 * Configures and runs a multi-channel I/V sweep measurement built from atomic setup objects: port,
 * sweep, bias, pulse, monitor, timing, ADC, wait, SPGU and selector relay. The setups are preset
 * together and set up in a fixed order. Data selection builds up to four readers: the monitor
 * claims descriptors first, sweep and bias take from the remainder, and a NaN generator covers
 * anything left unclaimed. InvokeMeasurement picks the monitor mode from the sweep and bias
 * settings and sets up each atomic setup, checking its errors. It then sets up bias inside an
 * opened command queue and hands off to Feed or StepAndFeed. These trigger, flush the queue and
 * pass each row, read into one shared array, to SinkData until the data ends or the run aborts.
 * Nested finally blocks tear down the SPGU and port unless bias retention is on, and always end
 * with SinkData(null).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.InterOpModels;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.DataModels.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

using ICommand = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ICommand;
using ICommandWriter = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ICommandWriter;
using ICommandQuery = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ICommandQuery;
using ConstantValues = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.Constants;
using ErrorCode = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ErrorCode;
using ResponseFormat = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ResponseFormat;

using IMultiChannelIvSweepSetupFunction = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IMultiChannelIvSweepSetupFunction;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
  /// <summary>
  /// Abstract base: derived classes pass concrete setup instances to the protected constructor, and
  /// this class owns the measurement sequence built around them.
  /// </summary>
  [
  Guid("d10df387-f106-483a-8c5c-b8d351c14665"),
  XmlRoot(ElementName = "MultiChannelIvSweepSetupFunctionBase",
          Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")
  ]
  public abstract class MultiChannelIvSweepSetupFunctionBase :
    MeasurementFunction,
    IMultiChannelIvSweepSetupFunction
  {
    // Nested Types

    [
    XmlRoot(ElementName = "Binding",
            Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions.MultiChannelIvSweepSetupFunctionBase")
    ]
    public new class Binding : MeasurementFunction.Binding
    {
      // Construction
      public Binding() { }

      /// <summary>
      /// Binds to a measurement function of this type; Bound below narrows the base binding by
      /// casting.
      /// </summary>
      public Binding(MultiChannelIvSweepSetupFunctionBase target) :
        base(target) { }

      protected Binding(Binding x) :
        base(x) { }

      public new MultiChannelIvSweepSetupFunctionBase Bound
      {
        get
        {
          // The cast throws InvalidCastException if the base binding holds a function of another
          // type.
          return (MultiChannelIvSweepSetupFunctionBase) base.Bound;
        }
      }

      // Operations
      public override MeasurementFunction.Binding Clone()
      {
        // Clones through the protected copy constructor, so the clone keeps this binding's base
        // state.
        return new Binding(this);
      }
    } // End of Class Binding


    // Delegates

    private delegate bool FeedingMethod(int outputOrder);

    // Data

    private const int feedTimeout = 1500;

    /// <summary>
    /// Atomic setups: the main constructor presets each with the context, and the copy constructor
    /// replaces each with a clone.
    /// </summary>
    protected MultiChannelPortSetup port;
    protected MultiChannelIvSweepSourceSetup sweep;
    protected MultiChannelBiasSetup bias;
    protected MultiChannelIvPulseSetup pulse;
    protected MultiChannelIvSweepMonitorSetup monitor;
    protected IvSweepTimingSetup timing;
    protected AdcSetup adc;
    protected WaitTimeSetup wait;
    protected MultiChannelSpguSetup spgu;
    protected SelectorSemiconductorRelaySetup selectorRelay;
    /// <summary>
    /// trigger starts each measurement and is the handle used to abort it; spguTrigger is tied to
    /// the spgu setup in both constructors.
    /// </summary>
    private InternalTrigger trigger;
    protected SpguInternalTrigger @spguTrigger;

    /// <summary>
    /// Readers stay null until SelectData or SecureDataReaders builds them; Feed and StepAndFeed
    /// assume all four are set.
    /// </summary>
    private Spa.Primitives.IChannelDataReader sweepDataReader;
    private Spa.Primitives.IChannelDataReader biasDataReader;
    private Spa.Primitives.IChannelDataReader monitorDataReader;
    private Spa.Functions.NanDataGeneratorSet nanDataReader;


    // Construction
    protected MultiChannelIvSweepSetupFunctionBase(
      ISetupContext context,
      MultiChannelPortSetup port,
      MultiChannelIvSweepSourceSetup sweep,
      MultiChannelBiasSetup bias,
      MultiChannelIvPulseSetup pulse,
      MultiChannelIvSweepMonitorSetup monitor,
      IvSweepTimingSetup timing,
      AdcSetup adc,
      WaitTimeSetup wait,
      MultiChannelSpguSetup spgu,
      SelectorSemiconductorRelaySetup selectorRelay) :
      base(context)
    {
      // Rejects every null setup before any field is stored or any Preset runs.
      Throw.ForNullArgs(port, sweep, bias, pulse, monitor, timing, adc, wait, spgu, selectorRelay);

      // Atomic Setups
      this.port = port; port.Preset(context);
      this.sweep = sweep; sweep.Preset(context);
      this.bias = bias; bias.Preset(context);
      this.pulse = pulse; pulse.Preset(context);
      this.monitor = monitor; monitor.Preset(context);
      this.timing = timing; timing.Preset(context);
      this.adc = adc; adc.Preset(context);
      this.wait = wait; wait.Preset(context);
      this.spgu = spgu; spgu.Preset(context);
      this.selectorRelay = selectorRelay; selectorRelay.Preset(context);

      // Objects of Assistance
      spguTrigger = new SpguInternalTrigger(context);
      // Associating the SPGU trigger with this function's spgu lets Probe, Trigger, SetDown and
      // Stop act on that setup.
      spguTrigger.Associate(this.spgu);
      trigger = new InternalTrigger(context);

      // Data Readers
      sweepDataReader = null;
      // Null readers make the first GetData or InvokeMeasurement build the default selection.
      biasDataReader = null;
      monitorDataReader = null;
      nanDataReader = null;
    }

    /// <summary>
    /// Copy constructor: each setup is cloned, and new triggers are created and tied to the cloned
    /// spgu. Readers are not carried over; they are rebuilt on demand.
    /// </summary>
    protected MultiChannelIvSweepSetupFunctionBase(MultiChannelIvSweepSetupFunctionBase x) :
      base(x)
    {
      // Atomic Setups
      port = (MultiChannelPortSetup) x.port.Clone();
      sweep = (MultiChannelIvSweepSourceSetup) x.sweep.Clone();
      bias = (MultiChannelBiasSetup) x.bias.Clone();
      pulse = (MultiChannelIvPulseSetup) x.pulse.Clone();
      monitor = (MultiChannelIvSweepMonitorSetup) x.monitor.Clone();
      timing = (IvSweepTimingSetup) x.timing.Clone();
      adc = (AdcSetup) x.adc.Clone();
      wait = (WaitTimeSetup) x.wait.Clone();
      selectorRelay = (SelectorSemiconductorRelaySetup) x.selectorRelay.Clone();
      spgu = (MultiChannelSpguSetup) x.spgu.Clone();

      // Objects of Assistance
      spguTrigger = new SpguInternalTrigger(Context);
      spguTrigger.Associate(spgu);
      trigger = new InternalTrigger(Context);

      // Data Readers
      sweepDataReader = null;
      biasDataReader = null;
      monitorDataReader = null;
      nanDataReader = null;
    }

    // Other Properties
    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IMultiChannelPortSetup IMultiChannelIvSweepSetupFunction.Port
    {
      // Each explicit interface property and its public typed twin return the same field object,
      // so changes through either are shared.
      get { return port; }
    }

    [XmlIgnore]
    public MultiChannelPortSetup Port
    {
      get { return port; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IMultiChannelIvSweepSourceSetup IMultiChannelIvSweepSetupFunction.Sweep
    {
      get { return sweep; }
    }

    [XmlIgnore]
    public MultiChannelIvSweepSourceSetup Sweep
    {
      get { return sweep; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IMultiChannelBiasSetup IMultiChannelIvSweepSetupFunction.Bias
    {
      get { return bias; }
    }

    [XmlIgnore]
    public MultiChannelBiasSetup Bias
    {
      get { return bias; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IMultiChannelIvPulseSetup IMultiChannelIvSweepSetupFunction.Pulse
    {
      get { return pulse; }
    }

    [XmlIgnore]
    public MultiChannelIvPulseSetup Pulse
    {
      get { return pulse; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IMultiChannelIvSweepMonitorSetup IMultiChannelIvSweepSetupFunction.Monitor
    {
      get { return monitor; }
    }

    [XmlIgnore]
    public MultiChannelIvSweepMonitorSetup Monitor
    {
      get { return monitor; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IIvSweepTimingSetup IMultiChannelIvSweepSetupFunction.Timing
    {
      get { return timing; }
    }

    [XmlIgnore]
    public IvSweepTimingSetup Timing
    {
      get { return timing; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IAdcSetup IMultiChannelIvSweepSetupFunction.Adc
    {
      get { return adc; }
    }

    [XmlIgnore]
    public AdcSetup Adc
    {
      get { return adc; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IWaitTimeSetup IMultiChannelIvSweepSetupFunction.Wait
    {
      get { return wait; }
    }

    [XmlIgnore]
    public WaitTimeSetup Wait
    {
      get { return wait; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.ISelectorSemiconductorRelaySetup IMultiChannelIvSweepSetupFunction.SelectorRelay
    {
      get { return selectorRelay; }
    }

    [XmlIgnore]
    public SelectorSemiconductorRelaySetup SelectorRelay
    {
      get { return selectorRelay; }
    }

    [XmlIgnore]
    Spa.Primitives.ServiceInterface.IMultiChannelSpguSetup IMultiChannelIvSweepSetupFunction.Spgu
    {
      get { return spgu; }
    }

    [XmlIgnore]
    public MultiChannelSpguSetup Spgu
    {
      get { return spgu; }
    }

    // Operations
    public override void Preset(ISetupContext context)
    {
      // The base preset runs first; then every setup and both triggers are preset with Context.
      base.Preset(context);
      Preset();
    }

    public void InspectSetups()
    {
      // Only sweep and bias are inspected here; the other setups are checked during
      // InvokeMeasurement.
      sweep.Inspect();
      bias.Inspect();
    }

    public override DatumDescriptorSet CollectData()
    {
      // Descriptors are gathered in the order sweep, bias, then monitor time stamps.
      DatumDescriptorSet ddset = new DatumDescriptorSet();

      sweep.CollectData(ddset);
      bias.CollectData(ddset);
      monitor.CollectTimeStampData(ddset);
      return ddset;
    }

    public override void SelectData(DatumDescriptorSet selection)
    {
      // A null selection is rejected before any reader is rebuilt.
      Verify.NotNull(selection);

      CreateDataReaders(selection);
    }

    public override DatumDescriptorSet GetData()
    {
      // Guarantees readers exist, falling back to the primary first-sweep data when nothing has
      // been selected. Descriptors are added in reader order, and a name appearing twice raises
      // DuplicateDataNameException.
      SecureDataReaders();

      DatumDescriptorSet dset = new DatumDescriptorSet();

      if (sweepDataReader != null)
        Collect(dset, sweepDataReader);

      if (biasDataReader != null)
        Collect(dset, biasDataReader);

      if (monitorDataReader != null)
        Collect(dset, monitorDataReader);

      if (nanDataReader != null)
        Collect(dset, nanDataReader);

      return dset;
    }

    public override int Var2Count
    {
      get
      {
        // The secondary step count is reported only when the secondary sweep is enabled; otherwise
        // there is no second variable.
        if (!sweep.Secondary.Sweep.Enabled)
          return 0;

        return sweep.Secondary.Sweep.Count;
      }
    }

    protected override bool InvokeMeasurement()
    {
      // With a secondary sweep, each of its steps runs one primary sweep (StepAndFeed); otherwise
      // a single run is fed.
      FeedingMethod feed;
      if (sweep.Secondary.Sweep.Enabled)
        feed = StepAndFeed;
      else
        feed = Feed;

      try
      {
        // The monitor mode must be decided before sweep and bias are set up, because both SetUp
        // calls below branch on monitor.Mode.
        SecureDataReaders();
        SwitchMonitorMode();
        Context.Cuio.ClearError();
        Context.Cuio.ClearBuffer();

        port.SetUp();

        // Retention can work properly at this point.
        if (sweep.Primary.BiasRetentive)
          port.Retain();

        try
        {
          Context.Cuio.Write(new Intrinsics.Wncc());
          // In Pulsed mode, sweep.SetUp and then bias.SetUp each take the next output order and
          // return the one after. For example, if sweep returns 3, bias starts numbering at 3. The
          // final value goes to feed, where StepAndFeed passes it to the secondary step.
          int postOrder = 1;

          // Preparing for bias measure
          selectorRelay.SetUp();
          selectorRelay.ThrowOnError();

          // SwitchMonitorMode always leaves one of these two modes, so one branch always runs.
          switch (monitor.Mode)
          {
            case MultiChannelIvSweepMonitorSetup.Modes.Pulsed:
              postOrder = sweep.SetUp(postOrder);
              break;
            case MultiChannelIvSweepMonitorSetup.Modes.Spot:
              sweep.SetUp();
              break;
          }
          // Each SetUp is followed by its ThrowOnError, so a failing setup stops the sequence
          // before later setups run and before the queue opens.
          sweep.ThrowOnError();

          timing.SetUp();
          timing.ThrowOnError();

          wait.SetUp();
          wait.ThrowOnError();

          // Everything for measure except BIAS
          adc.SetUp();
          adc.ThrowOnError();

          if (monitor.Mode == MultiChannelIvSweepMonitorSetup.Modes.Pulsed)
          {
            // Timing is applied to the pulse before its setup, and the inspectors run between
            // pulse.SetUp and pulse.ThrowOnError.
            timing.ApplyTo(pulse);
            pulse.SetUp();

            // Additional validation test on the effect of the SMU pulse parameters
            SmuPulseDutyCycleInspector.Inspect(Context, pulse, sweep, bias);
            SmuPulseApertureTimingInspector.Inspect(Context, adc.HsAdc, pulse);
            SmuPulsePeakTimingInspector.Inspect(Context, pulse);

            pulse.ThrowOnError();
          }
          monitor.SetUp();
          monitor.ThrowOnError();

          spgu.SetUp();
          spgu.ThrowOnError();

          spguTrigger.Probe();

          // Returning here still runs the outer finally blocks, so cleanup and SinkData(null)
          // happen.
          if (Aborting)
            return false;

          // Bias setup and the feed's trigger commands go into the queue; Feed and StepAndFeed
          // flush it. The finally closes the queue even when an exception is thrown.
          Context.Cuio.OpenQueue();
          try
          {
            switch (monitor.Mode)
            {
              case MultiChannelIvSweepMonitorSetup.Modes.Pulsed:
                postOrder = bias.SetUp(postOrder);
                break;
              case MultiChannelIvSweepMonitorSetup.Modes.Spot:
                bias.SetUp();
                break;
            }
            bias.ThrowOnError();

            if (Aborting)
              return false;

            return feed(postOrder);
          }
          finally
          {
            Context.Cuio.CloseQueue();
          }
        }
        finally
        {
          // Cleanup: an asserted error aborts the trigger and aborting stops the SPGU. Without
          // bias retention the SPGU is stopped and the port stabilized, while retention leaves
          // outputs as they are.
          if (ErrorAsserted)
            trigger.Abort();

          if (Aborting)
            spguTrigger.Stop();

          if (!sweep.Primary.BiasRetentive)
          {
            spguTrigger.Stop();
            port.Stabilize();
          }
        }
      }
      finally
      {
        // Runs on every exit path, including exceptions from setup or reading.
        this.SinkData(null);
      }
    }

    protected override void AbortMeasurement()
    {
      // Abort is handled entirely by the internal trigger.
      trigger.Abort();
    }

    protected override ErrorCode[] GetErrorMask()
    {
      return new ErrorCode[] { new ErrorCode(227) };
    }

    private void Preset()
    {
      // Order matches the constructor, followed by the two triggers.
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

    private bool Feed(int outputOrder)
    {
      // One row is laid out as sweep, bias, monitor, then NaN slots. For example, with 2 sweep, 1
      // bias and 3 monitor descriptors, bias starts at 2, monitor at 3 and NaN at 6. The same
      // array is reused for every row.
      int firstSweepIndex = 0;
      int firstBiasIndex = firstSweepIndex + sweepDataReader.DatumDscrs.Count;
      int firstMonitorIndex = firstBiasIndex + biasDataReader.DatumDscrs.Count;
      int firstNanGeneratorIndex = firstMonitorIndex + monitorDataReader.DatumDscrs.Count;
      IQualifiedDouble[] datums = new IQualifiedDouble[sweepDataReader.DatumDscrs.Count
                                                       +
                                                       biasDataReader.DatumDscrs.Count
                                                       +
                                                       monitorDataReader.DatumDscrs.Count
                                                       +
                                                       nanDataReader.DatumDscrs.Count];

      // The SPGU is triggered before the measurement trigger.
      spguTrigger.Trigger();
      trigger.Trigger();

      // After this codelet, BIAS source output will be turned off quickly.
      // in case where the SPGU pulses stop too soon.
      if (!sweep.Primary.BiasRetentive && !spguTrigger.Retentive)
      {
        // With neither bias nor SPGU retention, the SPGU and port are set down right after
        // triggering.
        spguTrigger.SetDown();
        port.SetDown();
      }

      // Sends the queued bias setup and trigger commands to the instrument.
      Context.Cuio.FlushQueue();
      bool ended = false;
      do
      {
        try
        {
          // Reads run monitor, sweep, then bias and short-circuit: a negative return from one ends
          // the run, and the later readers are not read for that row.
          ended = monitorDataReader.Read(feedTimeout, datums, firstMonitorIndex) < 0
               || sweepDataReader.Read(feedTimeout, datums, firstSweepIndex) < 0
               || biasDataReader.Read(feedTimeout, datums, firstBiasIndex) < 0;

          if (!ended)
          {
            // Each full row gets its NaN slots filled, then the whole array goes to SinkData.
            nanDataReader.Read(datums, firstNanGeneratorIndex);

            this.SinkData(datums);
          }
        }
        catch (Bus.ServiceInterface.TimeoutException)
        {
          // On timeout, the run counts as ended if any reader has flagged DataEnded. If it has not
          // ended and an error is asserted, the method returns true at once; otherwise the read is
          // retried.
          ended = monitorDataReader.DataEnded
               || sweepDataReader.DataEnded
               || biasDataReader.DataEnded;

          if (!ended && ErrorAsserted)
            return true;
        }
      } while (!ended && !Aborting);

      // The loop left without the data ending, so it left by aborting: the trigger is aborted and
      // false is returned.
      if (!ended)
      {
        trigger.Abort();
        return false;
      }

      // An operative SPGU is waited on before reporting success.
      if (spguTrigger.Operative)
        WaitForSpguCompletion();

      return true;
    }

    private bool StepAndFeed(int outputOrder)
    {
      int firstSweepIndex = 0;
      int firstBiasIndex = firstSweepIndex + sweepDataReader.DatumDscrs.Count;
      int firstMonitorIndex = firstBiasIndex + biasDataReader.DatumDscrs.Count;
      int firstNanGeneratorIndex = firstMonitorIndex + monitorDataReader.DatumDscrs.Count;
      IQualifiedDouble[] datums = new IQualifiedDouble[sweepDataReader.DatumDscrs.Count
                                                       +
                                                       biasDataReader.DatumDscrs.Count
                                                       +
                                                       monitorDataReader.DatumDscrs.Count
                                                       +
                                                       nanDataReader.DatumDscrs.Count];

      // One primary sweep runs per secondary step, and the loop stops early once an error is
      // asserted.
      SmuSecondarySweepSetup swp = sweep.Secondary.Sweep;
      int loopCount = swp.Count;
      for (int loop = 0; loop < loopCount && !ErrorAsserted; loop++)
      {
        // DataEnded flags from the previous step are cleared so the new step is not ended
        // immediately.
        monitorDataReader.ClearDataEnded();
        sweepDataReader.ClearDataEnded();
        biasDataReader.ClearDataEnded();

        // The SPGU is triggered once, on the first step only.
        if (loop == 0)
          spguTrigger.Trigger();

        // The secondary value for this step is output using the order number from setup, and then
        // the measurement is triggered.
        swp.Step(loop, outputOrder);
        trigger.Trigger();

        // After this codelet, BIAS sourcse output will be turned off quickly
        if (loop == loopCount - 1 && !sweep.Primary.BiasRetentive && !spguTrigger.Retentive)
        {
          // Early set-down happens only after the last step's trigger, so earlier steps keep their
          // bias.
          spguTrigger.SetDown();
          port.SetDown();
        }

        Context.Cuio.FlushQueue();
        bool ended = false;
        do
        {
          try
          {
            ended = monitorDataReader.Read(feedTimeout, datums, firstMonitorIndex) < 0
                 || sweepDataReader.Read(feedTimeout, datums, firstSweepIndex) < 0
                 || biasDataReader.Read(feedTimeout, datums, firstBiasIndex) < 0;

            if (!ended)
            {
              nanDataReader.Read(datums, firstNanGeneratorIndex);

              this.SinkData(datums);
            }
          }
          catch (Bus.ServiceInterface.TimeoutException)
          {
            ended = monitorDataReader.DataEnded
                 || sweepDataReader.DataEnded
                 || biasDataReader.DataEnded;

            if (!ended && ErrorAsserted)
              return true;
          }
        } while (!ended && !Aborting);

        // Same abort handling as Feed; the remaining steps are skipped.
        if (!ended)
        {
          trigger.Abort();
          return false;
        }
      }

      if (spguTrigger.Operative)
        WaitForSpguCompletion();

      return true;
    }

    private void WaitForSpguCompletion()
    {
      // Polls in 100 ms slices until Cuio reports the issue, or until an abort or error.
      do
      {
      }
      while (!Aborting
          && !ErrorAsserted
          && !Context.Cuio.WaitForIssue(TimeSpan.FromMilliseconds(100)));

      // For a retentive SPGU, this spins while it is retaining. An abort breaks out of the wait
      // and an error returns at once.
      if (spguTrigger.Retentive)
        do
        {
          if (Aborting)
            break;

          if (ErrorAsserted)
            return;
        }
        while (spguTrigger.Retaining);
    }

    private void SecureDataReaders()
    {
      // If all four readers exist, the current selection is kept; if any is missing, all four are
      // rebuilt from the primary first-sweep data.
      if (sweepDataReader != null
       && biasDataReader != null
       && monitorDataReader != null
       && nanDataReader != null)
        return;

      DatumDescriptorSet selection = new DatumDescriptorSet();
      sweep.Primary.CollectFirstSweepData(selection);

      CreateDataReaders(selection);
    }

    private void CreateDataReaders(DatumDescriptorSet selection)
    {
      // Source ranges are confined before the readers are chosen.
      sweep.ConfineSourceRange();
      bias.ConfineSourceRange();

      // The monitor claims its descriptors first. Sweep and bias then each select from the same
      // remainder, which excludes only the monitor's picks.
      monitorDataReader = monitor.SelectData(selection);

      DatumDescriptorSet remainder = selection.Clone();
      remainder.Remove(monitorDataReader.DatumDscrs);
      sweepDataReader = sweep.SelectData(remainder);
      biasDataReader = bias.SelectData(remainder);

      DatumDescriptorSet nanDDSet = new DatumDescriptorSet();
      // Any selected descriptor claimed by no reader gets a NaN generator, so every selected name
      // still yields a value.
      for (int i = 0; i < selection.Count; ++i)
      {
        DatumDescriptor dd = selection[i];

        if (monitorDataReader.DatumDscrs.IndexOf(dd) < 0
         && biasDataReader.DatumDscrs.IndexOf(dd) < 0
         && sweepDataReader.DatumDscrs.IndexOf(dd) < 0)
          nanDDSet.Add(dd);
      }

      nanDataReader = new Spa.Functions.NanDataGeneratorSet(nanDDSet);
    }

    private void Collect(DatumDescriptorSet buffer, Spa.Primitives.IChannelDataReader reader)
    {
      DatumDescriptorSet dset = reader.CloneDatumDscrs();
      for (int i = 0; i < dset.Count; ++i)
        try
        {
          buffer.Add(dset[i]);
        }
        catch (ArgumentException)
        {
          // An ArgumentException from Add means the name is already present; it is rethrown as
          // DuplicateDataNameException naming the datum.
          throw new Spa.Primitives.ServiceInterface.DuplicateDataNameException(dset[i].Name);
        }
    }

    private void Collect(DatumDescriptorSet buffer, Spa.Functions.NanDataGeneratorSet reader)
    {
      // Same duplicate handling as the channel-reader overload, applied to NaN generator
      // descriptors.
      DatumDescriptorSet dset = reader.CloneDatumDscrs();
      for (int i = 0; i < dset.Count; ++i)
        try
        {
          buffer.Add(dset[i]);
        }
        catch (ArgumentException)
        {
          throw new Spa.Primitives.ServiceInterface.DuplicateDataNameException(dset[i].Name);
        }
    }

    /// <summary>
    /// Detects and returns the mode of the monitor. Based upon the detection result,
    /// sets the mode of the monitor setup, a member of the measurement function.
    /// </summary>
    /// <description>
    /// If a SMU is set to generate staircase sweep output with its invariant output value being timer-controlled
    /// and applied simultaneous with the other SMUs, the monitor mode is set to "Pulsed". 
    /// Otherwise, the mode is set to "Spot".
    /// </description>
    /// <returns>
    /// A value indicating the mode of the monitor. 0x00 for Spot and 0x01 for Pulse.
    /// </returns>
    private MultiChannelIvSweepMonitorSetup.Modes SwitchMonitorMode()
    {
      // Iterates through the sequence
      var ss = sweep.Primary.Sequence;
      // The first pulsed source found wins, checked in the order primary sequence, secondary
      // sweep, then biases. The result is stored in monitor.Mode, and InvokeMeasurement ignores
      // the return value.
      int i;
      for (i = 0; i < ss.Count; ++i)
        if (ss[i].Sweep.MultiChannelPulsed)
          return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.Pulsed;

      // examines if the secondary sweep is enabled and the sweep is multi channel pulsed
      if (sweep.Secondary.Sweep.Enabled && sweep.Secondary.Sweep.MultiChannelPulsed)
        return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.Pulsed;

      // Examines the SMU biases; if they are pulsed, MultiChannelPulsed is true
      var bs = bias.Sequence;
      for (i = 0; i < bs.Count; ++i)
      {
        // Bias entries that are not SmuIvBiasSetup are skipped and never make the mode Pulsed.
        SmuIvBiasSetup single = bs[i] as SmuIvBiasSetup;
        if (single != null && single.Bias.MultiChannelPulsed)
          return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.Pulsed;
      }

      // No SMU in the sweeps or biases is pulsed
      return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.Spot;
    }
  } // End of Class MultiChannelIvSweepSetupFunctionBase
} // End of Namespace
