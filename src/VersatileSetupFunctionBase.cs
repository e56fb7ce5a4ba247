/*
 * Runs a measurement built from a port setup, a command procedure, a monitor and a selector relay,
 * and streams the monitored data to the sink. The constructors and Preset treat the four setups as
 * one unit, so they are preset, cloned and associated together. SelectData splits the chosen
 * descriptors across three readers: monitor, index and a NaN filler. Feed reads from those readers
 * and is wired into every buffer-reader command in the procedure. InvokeMeasurement sets up
 * hardware, runs ExecuteProcedure and tears down in nested finally blocks. Readers are created
 * with an empty selection if any of them is still missing when data or a measurement is requested.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
  [XmlRoot("VersatileSetupFunctionBase", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
  [Guid("EE598889-3D03-4895-85F0-93EA07219572")]
  public abstract class VersatileSetupFunctionBase: MeasurementFunction, IVersatileSetupFunction
  {
    /// <summary>
    /// Timeout for each reader Read in Feed. A timeout there does not end the feed; Feed checks for
    /// data end, error and abort, and then tries again.
    /// </summary>
    private const int feedTimeout = 1500 ; // ms

    protected MultiChannelPortSetup port = null ;
    protected VersatileProcedureSetup procedure = null ;
    protected VersatileMonitorSetup monitor = null ;
    protected SelectorSemiconductorRelaySetup selectorRelay = null ;
    private InternalTrigger trigger = null ;

    /// <summary>
    /// The three readers stay null until SelectData or SecureDataReaders runs, which is why GetData
    /// and Feed call SecureDataReaders first.
    /// </summary>
    private IChannelDataReader monitorDataReader = null ;
    private IChannelDataReader indexDataReader = null ;
    private NanDataGeneratorSet nanDataReader = null ;

    protected VersatileSetupFunctionBase(ISetupContext context,
                                      MultiChannelPortSetup port,
                                      VersatileProcedureSetup procedure,
                                      VersatileMonitorSetup monitor,
                                      SelectorSemiconductorRelaySetup selectorRelay)
      : base(context)
    {
      Throw.ForNullArgs(port, procedure, monitor, selectorRelay);

      (this.port = port).Preset(context);
      (this.procedure = procedure).Preset(context);
      (this.monitor = monitor).Preset(context);
      (this.selectorRelay = selectorRelay).Preset(context);

      // Association follows the assignment so the monitor is linked to the same port instance this
      // function holds.
      this.monitor.Associate(this.port);
      this.trigger = new InternalTrigger(context);

      this.monitorDataReader = null;
      this.indexDataReader = null;
      this.nanDataReader = null;
      this.queryTestSetupName = new TestSetupNameQuery(TestSetupNameQueryFallback);
    }

    /// <summary>
    /// Each setup is deep-cloned, but readers are not copied, so a copy must select data again or
    /// it gets empty readers. The name query is also reset to the fallback rather than taken from
    /// x.
    /// </summary>
    protected VersatileSetupFunctionBase(VersatileSetupFunctionBase x) : base(x)
    {
      this.port = (MultiChannelPortSetup)x.port.Clone();
      this.procedure = (VersatileProcedureSetup)x.procedure.Clone();
      this.monitor = (VersatileMonitorSetup)x.monitor.Clone();
      // Re-associates so the cloned monitor refers to the cloned port, not to x's port.
      monitor.Associate(this.port);

      this.selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
      this.trigger = new InternalTrigger(this.Context);

      this.monitorDataReader = null;
      this.indexDataReader = null;
      this.nanDataReader = null;
      this.queryTestSetupName = new TestSetupNameQuery(TestSetupNameQueryFallback);
    }

    #region interface ISetup
    /// <summary>
    /// The base preset runs first, then the private Preset, which passes Context to every
    /// component, including the trigger.
    /// </summary>
    public override void Preset(ISetupContext context)
    {
      base.Preset(context);
      Preset();
    }
    #endregion

    #region interface IDataCollector
    /// <summary>
    /// Only the monitor contributes descriptors of available data.
    /// </summary>
    public override DatumDescriptorSet CollectData()
    {
      DatumDescriptorSet set = new DatumDescriptorSet();
      monitor.CollectData(set);
      return set;
    }
    #endregion

    #region interface IDataSelector
    public override void SelectData(DatumDescriptorSet selection)
    {
      Verify.NotNull(selection);
      // Replaces any readers built earlier with ones for this selection.
      CreateDataReaders(selection);
    }
    #endregion

    #region interface IDataSink
    /// <summary>
    /// Descriptors are concatenated in monitor, index, NaN order, the same order Feed uses to lay
    /// out each data row. A repeated name raises DuplicateDataNameException.
    /// </summary>
    public override DatumDescriptorSet GetData()
    {
      SecureDataReaders();

      DatumDescriptorSet buffer = new DatumDescriptorSet();
      if (monitorDataReader != null)
        this.Collect(buffer, monitorDataReader);
      if (indexDataReader != null)
        this.Collect(buffer, indexDataReader);
      if (nanDataReader != null)
        Collect(buffer, nanDataReader);

      return buffer;
    }
    #endregion
    #region declaration of interface IVersatileSetupFunction
    [XmlIgnore] IMultiChannelPortSetup IVersatileSetupFunction.Port { get { return port; } }
    [XmlIgnore] public MultiChannelPortSetup Port { get { return port; } }
    [XmlIgnore] IVersatileProcedureSetup IVersatileSetupFunction.Procedure { get { return procedure; } }
    [XmlIgnore] public VersatileProcedureSetup Procedure { get { return procedure; } }
    [XmlIgnore] IVersatileMonitorSetup IVersatileSetupFunction.Monitor { get { return monitor; } }
    [XmlIgnore] public VersatileMonitorSetup Monitor { get { return monitor; } }
    [XmlIgnore] ISelectorSemiconductorRelaySetup IVersatileSetupFunction.SelectorRelay { get { return selectorRelay; } }
    [XmlIgnore] public SelectorSemiconductorRelaySetup SelectorRelay { get { return selectorRelay; } }
    #endregion

    public delegate string TestSetupNameQuery();

    [XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions.VersatileSetupFunctionBase")]
    public new class Binding : MeasurementFunction.Binding
    {
      public Binding() : base()
      {
      }

      public Binding(VersatileSetupFunctionBase target) : base(target)
      {
      }

      protected Binding(Binding x) : base(x)
      {
      }

      public new VersatileSetupFunctionBase Bound { get { return (VersatileSetupFunctionBase)base.Bound; } }

      public override MeasurementFunction.Binding Clone()
      {
        return new Binding(this);
      }
    }

    /// <remarks>
    /// Define this member for testability
    /// </remarks>
    public void SetTestSetupNameQuery(TestSetupNameQuery query)
    {
      // Passing null restores the fallback, which yields an empty name.
      this.queryTestSetupName = (query != null ? query : new TestSetupNameQuery(TestSetupNameQueryFallback));
    }

    TestSetupNameQuery queryTestSetupName = null;

    #region method MeasurementFunction.InvokeMeasurement
    /// <summary>
    /// The finally blocks unwind in layers: the procedure's teardown queue, then the trigger abort
    /// and stabilization, then SinkData(null) and configurator sync. The last layer runs even if
    /// port setup throws.
    /// </summary>
    protected override bool InvokeMeasurement()
    {
      try
      {
        SecureDataReaders();

        Context.Cuio.ClearBuffer();
        Context.Cuio.ClearError();
        port.SetUp();
        // With BiasRetentive set, the port is retained and later neither set down nor stabilized,
        // so bias stays applied after the run.
        if (procedure.BiasRetentive)
          port.Retain();

        try
        {
          selectorRelay.SetUp();
          selectorRelay.ThrowOnError();
          monitor.SetUp();
          monitor.ThrowOnError();

          // Returning here still runs both outer finally blocks, so the port is stabilized (unless
          // retentive) and the sink is closed with null.
          if (Aborting)
            return false;

          try
          {
            return ExecuteProcedure();
          }
          finally
          {
            // The queue is opened and closed on every exit. SetDown and the flush happen only when
            // the run was not aborted and bias is not retentive.
            Context.Cuio.OpenQueue();

            if (!Aborting && !procedure.BiasRetentive)
            {
              port.SetDown();
              Context.Cuio.FlushQueue();
            }

            Context.Cuio.CloseQueue();
          }
        }
        finally
        {
          // A bus error asserted during the run aborts the trigger before the port is stabilized.
          if (ErrorAsserted)
            trigger.Abort();

          if (!procedure.BiasRetentive)
            port.Stabilize();
        }
      }
      finally
      {
        // Null is passed to SinkData after every run, including failed and aborted ones.
        SinkData(null);
        PowerFixturePresetManager.Control.SyncAllConfigurators();
      }
    }
    #endregion

    #region method MeasurementFunction.AbortMeasurement
    protected override void AbortMeasurement()
    {
    }
    #endregion

    void Preset()
    {
      port.Preset(Context);
      procedure.Preset(Context);
      monitor.Preset(Context);
      selectorRelay.Preset(Context);
      trigger.Preset(Context);
    }

    #region implementation of SetUp
    /// <summary>
    /// Each WaitForIssue blocks for at most this span before Aborting is checked again.
    /// </summary>
    private static readonly TimeSpan readyPollingSpan = TimeSpan.FromMilliseconds(50);

    /// <summary>
    /// Issues each enabled command in Sequence order, waiting until the bus can accept it. Returns
    /// true when all commands completed, false when aborted, and throws on errors.
    /// </summary>
    bool ExecuteProcedure()
    {
      SetBuiltinCommandImplementation();

      procedure.Verify();
      procedure.SetUp();

      CommandSetup setup = null;
      try
      {
        // The program-memory queue is threaded through each Enqueue call and closed before leaving
        // on abort or error.
        ProgramMemoryQueue queue = null;
        for (int i=0; i < procedure.Sequence.Count; i++)
        {
          CommandSetup command = procedure.Sequence[i];
          if (command.Enabled)
          {
            IInstruction instruction = command.Instruction;
            do
            {
              if (Aborting)
              {
                CloseProgramMemoryQueue(queue);
                trigger.Abort();
                return false;
              }
            } while (!instruction.WaitForIssue(Context.Cuio, readyPollingSpan));

            // The error is checked after the wait and before the command is enqueued, so a failing
            // command is never issued.
            if (ErrorAsserted)
            {
              CloseProgramMemoryQueue(queue);
              command.ThrowOnError();
            }

            queue = instruction.Enqueue(queue);
            instruction.Issue(Context.Cuio);
            // Holds the last issued command, which the catch uses to locate the failure.
            setup = command;
          }
        }

        // After the last command, polls until the bus reports the whole sequence issued, or until
        // an abort.
        do
        {
          if (Aborting)
          {
            trigger.Abort();
            return false;
          }
        } while (!Context.Cuio.WaitForIssue(readyPollingSpan));

        if (ErrorAsserted)
          setup.ThrowOnError();
      }
      catch (GenericSetupException exception)
      {
        // An exception raised before any command was issued is passed on unchanged.
        if (setup == null)
          throw exception;

        // Listed codes map to specific aborted exceptions. Any other code is wrapped with a
        // 1-based position; for example, a failure at Sequence index 2 is reported as 3.
        switch (exception.Code)
        {
          case 227:             // DataAccessException, retrySweep
            throw new ServiceInterface.VersatileSweepAbortedException(queryTestSetupName(), exception);
          case 242:             // fatalSweep_qscvRequiresAbort
            throw new ServiceInterface.VersatileQscvAbortedException(queryTestSetupName(), exception);
          case 632:             // errSearchRequiresAbort, disturbDetect
            throw new ServiceInterface.VersatileSearchAbortedException(queryTestSetupName(), exception);
          case 660:             // err_disboardCalc
            throw new ServiceInterface.VersatileSamplingAbortedException(queryTestSetupName(), exception);
          default:
            throw new VersatileGenericSetupException(queryTestSetupName(),
                                                    procedure.Sequence.IndexOf(setup) + 1,
                                                    setup.Instruction.ToInstructionString(),
                                                    exception);
        }
      }

      return true;
    }

    private void CloseProgramMemoryQueue(ProgramMemoryQueue queue)
    {
      if (queue != null)
        queue.Close(Context.Cuio);
    }

    #endregion

    #region implements
    /// <summary>
    /// Every VersatileDataBufferReader in the sequence gets Feed as its method, whether or not it
    /// is enabled.
    /// </summary>
    private void SetBuiltinCommandImplementation()
    {
      for (int i = 0; i < procedure.Sequence.Count; i++)
      {
        VersatileDataBufferReader instruction = procedure.Sequence[i].Instruction as VersatileDataBufferReader;
        if (instruction != null)
          instruction.SetMethod(Feed);
      }
    }


    /// <summary>
    /// Descriptors that neither the monitor reader nor the index reader provides go to the NaN
    /// generator. For example, selection {A, B, C} with A from the monitor and B from the index
    /// leaves C for NaN.
    /// </summary>
    private void CreateDataReaders(DatumDescriptorSet selection)
    {
      monitorDataReader = monitor.CreateMonitorReader(selection);
      indexDataReader = monitor.CreateIndexReader(selection);

      DatumDescriptorSet nanSelection = new DatumDescriptorSet();
      for (int i = 0; i < selection.Count; i++)
      {
        DatumDescriptor dscr = selection[i];
        if (monitorDataReader.DatumDscrs.IndexOf(dscr) < 0 && indexDataReader.DatumDscrs.IndexOf(dscr) < 0)
          nanSelection.Add(dscr);
      }

      nanDataReader = new NanDataGeneratorSet(nanSelection);
    }

    /// <summary>
    /// Builds one row per pass. With 2 monitor, 1 index and 1 NaN descriptors, the offsets are 0, 2
    /// and 3 and the row length is 4. The same array is reused for every SinkData call.
    /// </summary>
    private bool Feed()
    {
      int monitorIndex = 0;
      int indexIndex = monitorIndex + monitorDataReader.DatumDscrs.Count;
      int nanIndex = indexIndex + indexDataReader.DatumDscrs.Count;

      IQualifiedDouble[] qualifiedDoubles = new IQualifiedDouble[monitorDataReader.DatumDscrs.Count + indexDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count];

      // Clearing the flags first means the DataEnded check after a timeout reflects only this
      // feed.
      monitorDataReader.ClearDataEnded();
      indexDataReader.ClearDataEnded();

      do
      {
        try
        {
          // A negative Read result ends the feed as completed.
          if (monitorDataReader.Read(feedTimeout, qualifiedDoubles, monitorIndex) < 0)
            return true;

          if (indexDataReader.Read(feedTimeout, qualifiedDoubles, indexIndex) < 0)
            return true;

          nanDataReader.Read(qualifiedDoubles, nanIndex);
          SinkData(qualifiedDoubles);
        }
        catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
        {
          // A timeout means success if the monitor data has ended, failure if an error is
          // asserted, and otherwise another read pass.
          if (monitorDataReader.DataEnded)
            return true;
          else if (ErrorAsserted)
            return false;
        }
      } while (!Aborting);

      return false;
    }

    /// <summary>
    /// If any reader is missing, all three are rebuilt from an empty selection, which discards any
    /// existing readers.
    /// </summary>
    private void SecureDataReaders()
    {
      if (monitorDataReader == null || indexDataReader == null || nanDataReader == null)
      {
        DatumDescriptorSet selection = new DatumDescriptorSet();
        CreateDataReaders(selection);
      }
    }

    /// <summary>
    /// An ArgumentException from Add is reported as a duplicate data name.
    /// </summary>
    private void Collect(DatumDescriptorSet buffer, IChannelDataReader reader)
    {
      DatumDescriptorSet set = reader.CloneDatumDscrs();
      for (int i = 0; i < set.Count; i++)
      {
        try
        {
          buffer.Add(set[i]);
        }
        catch (ArgumentException)
        {
          throw new DuplicateDataNameException(set[i].Name);
        }
      }
    }

    /// <summary>
    /// Same as the overload above, but for the NaN generator set.
    /// </summary>
    private static void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader)
    {
      DatumDescriptorSet set = reader.CloneDatumDscrs();
      for (int i = 0; i < set.Count; i++)
      {
        try
        {
          buffer.Add(set[i]);
        }
        catch (ArgumentException)
        {
          throw new DuplicateDataNameException(set[i].Name);
        }
      }
    }
    #endregion


    private static string TestSetupNameQueryFallback()
    {
      return string.Empty;
    }
  }

  public enum Target {
    Ciss, Coss, CgdCrss, Cgs, Cds, _2T_CMU_D_S, _2T_CMU_D_G, _2T_CMU_G_S, _2T_CMU_G_DS }

  public enum Terminal { Drain, Gate, Source }

}
