/*
 * Diagnoses one unit slot by sending a test query and polling for the reply, which sets the result
 * to Pass, Fail or None. Every result change masks the slot in the configuration on Fail, unmasks
 * it on Pass, and raises Updated. Diagnose runs SetUp in the cuio lock context. Abort or a cuio
 * error sets a flag that the poll loop checks, after which an abort command is sent and the reply
 * or the error notes decide the result. Recover sends a recovery command, then polls an
 * operation-complete query.
 */
using System;
using System.Threading;
using Setup = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.Setup;
using TstQ = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.TstQ;
using TstQR = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.TstQR;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{

  public class UnitDiagnosisItem : Setup, IUnitDiagnosisItem
  {

    public static UnitDiagnosisItem CreateGnduItem(ISetupContext context)
    {
      // The main-frame item takes its model and ROM revision from the main-frame configuration.
      return new UnitDiagnosisItem(context
          , Intrinsics.Slot.MainFrame
          , new Descriptor("GNDU+ADC", "Ground Unit and Central ADC.")
          , context.Configuration.MainFrame.Model
          , context.Configuration.MainFrame.RomRevision);
    }

    /// <summary>
    /// Slot, model and revision come from the maskless map entry for resDscr; each argument passes
    /// Verify.NotNull before use.
    /// </summary>
    public UnitDiagnosisItem(ISetupContext context, IResourceDescriptor resDscr)
        : this(Verify.NotNull(context)
            , (Intrinsics.Slot)Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot
            , Verify.NotNull(resDscr)
            , Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Model
            , Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Revision)
    {
    }

    /// <summary>
    /// Same lookup, but the target is the separate targets descriptor, so a multi-descriptor slot
    /// reports the joined name.
    /// </summary>
    public UnitDiagnosisItem(ISetupContext context, IResourceDescriptor resDscr, IDescriptor targets)
        : this(Verify.NotNull(context)
            , (Intrinsics.Slot)Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot
            , Verify.NotNull(targets)
            , Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Model
            , Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Revision)
    {
    }

    UnitDiagnosisItem(ISetupContext context, Intrinsics.Slot slot, IDescriptor target, string model, string revision)
        : base(context)
    {
      enabled = true;
      this.target = target;
      result = None;
      tstQ = new TstQ();
      tstQ.Slot = slot;
      rcv = new Rcv();
      rcv.Slot = slot;
      // Starts with an empty handler, so UpdateResult can invoke updated without a null check.
      updated = Fallback;
      this.model = model;
      this.revision = revision;
      notes = string.Empty;
      diagnosing = false;
      aborting = false;
    }

    const int timeout = 50;
    const int pollingSpan = 1000;

    public static readonly IDescriptor None = new Descriptor("----", "Not diagnosed yet.");
    public static readonly IDescriptor Pass = new Descriptor("PASS", "Diagnosis passed.");
    public static readonly IDescriptor Fail = new Descriptor("FAIL", "Diagnosis failed.");

    /// <summary>
    /// Volatile because Abort and the error handler set these flags while SetUp polls them.
    /// </summary>
    volatile bool enabled = false;
    IDescriptor target;
    IDescriptor result;
    TstQ tstQ;
    Rcv rcv;
    string model;
    string revision;
    string notes;
    EventHandler updated;
    volatile bool diagnosing = false;
    volatile bool aborting = false;

    public bool Enabled { get { return enabled; } set { enabled = value; } }

    /// <summary>
    /// True only after a Fail; None and Pass both count as available.
    /// </summary>
    public bool TargetUnavailable { get { return result.Equals(Fail); } }

    public IDescriptor Target { get { return target; } }

    public IDescriptor Result { get { return result; } }

    Spa.Intrinsics.ServiceInterface.ISlot IUnitDiagnosisItem.Slot { get { return Slot; } }

    public Intrinsics.Slot Slot { get { return tstQ.Slot; } }

    public string Model { get { return model; } }

    public string Revision { get { return revision; } }

    /// <summary>
    /// True when the target is an SMU descriptor missing from the map's Scuu-independent SMU list.
    /// </summary>
    public bool MountingScuu { get { return TestScuuMounting(); } }

    public string Notes { get { return notes; } }

    public event EventHandler Updated { add { updated += value; } remove { updated -= value; } }

    public void Diagnose()
    {
      ExecWithCuioLockContext(SetUp);
    }

    public override void SetUp()
    {
      // A disabled item keeps its previous result.
      if (!enabled)
        return;
      // Any cuio error during the run sets aborting, which ends the poll loop through
      // AbortDiagnosis; the handler is removed in finally so it does not outlive this run.
      Context.Cuio.ErrorOccurred += AssertAborting;
      try
      {
        diagnosing = true;
        aborting = false;
        InvokeDiagnosis();
      }
      finally
      {
        aborting = false;
        diagnosing = false;
        Context.Cuio.ErrorOccurred -= AssertAborting;
      }
    }

    public void Abort()
    {
      // Ignored when no SetUp is running, so the flag cannot be left set for the next run.
      if (!diagnosing)
        return;
      aborting = true;
    }

    public void Reflect(TstQR tstQR)
    {
      // Pass when this slot is absent from the failed slots, Fail otherwise.
      UpdateResult(Array.IndexOf(tstQR.FailedSlots, tstQ.Slot) < 0 ? Pass : Fail);
    }

    public void Clear() { UpdateResult(None); }

    public void Recover()
    {
      if (!enabled)
        return;
      ExecWithCuioLockContext(InvokeRecovery);
    }

    void InvokeDiagnosis()
    {
      Context.Cuio.ClearBuffer();
      Context.Cuio.Write(tstQ);
      // The result goes to None, raising Updated, while the reply is awaited.
      UpdateResult(None);
      while (true)
      {
        // Checked before each read, so an abort takes effect within one read timeout plus
        // pollingSpan.
        if (aborting)
        {
          AbortDiagnosis();
          break;
        }
        try
        {
          TstQR tstQR = TstQR.Parse(Context.Cuio.ReadAsString(timeout));
          notes = QueryErrorNotes();
          UpdateResult(Array.IndexOf(tstQR.FailedSlots, tstQ.Slot) < 0 ? Pass : Fail);
          break;
        }
        catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
        {
          Thread.Sleep(pollingSpan);
          continue;
        }
      }
    }

    void AbortDiagnosis()
    {
      // After the abort command one read is tried; if it times out, the error notes alone decide,
      // with empty notes giving None and any notes giving Fail.
      Context.Cuio.WriteAb();
      try
      {
        TstQR tstQR = TstQR.Parse(Context.Cuio.ReadAsString(timeout));
        notes = QueryErrorNotes();
        UpdateResult(Array.IndexOf(tstQR.FailedSlots, tstQ.Slot) < 0 ? Pass : Fail);
      }
      catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
      {
        while (true)
        {
          try
          {
            notes = QueryErrorNotes();
            UpdateResult(notes.Length == 0 ? None : Fail);
            break;
          }
          catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
          {
            Thread.Sleep(pollingSpan);
            continue;
          }
        }
      }
    }

    void AssertAborting(object sender, EventArgs args)
    {
      aborting = true;
    }

    void InvokeRecovery()
    {
      Context.Cuio.Write(rcv);
      while (true)
      {
        try
        {
          // Each retry clears the buffer and sends a fresh query before reading.
          Context.Cuio.ClearBuffer();
          Context.Cuio.Write(new OpcQ());
          OpcQR opcQR = OpcQR.Parse(Context.Cuio.ReadAsString(timeout));
          if (opcQR.Completed)
          {
            UpdateResult(None);
            // Unmasked here because UpdateResult(None) neither masks nor unmasks.
            Context.Configuration.Unmask(tstQ.Slot);
          }
          else
            UpdateResult(Fail);
          break;
        }
        catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
        {
          Thread.Sleep(pollingSpan);
          continue;
        }
      }
    }

    void UpdateResult(IDescriptor result)
    {
      // The field is assigned first; None leaves the mask state unchanged.
      if ((this.result = result).Equals(Fail))
        Context.Configuration.Mask(tstQ.Slot);
      else if (this.result.Equals(Pass))
        Context.Configuration.Unmask(tstQ.Slot);
      updated(this, EventArgs.Empty);
    }

    bool TestScuuMounting()
    {
      if (target is not SmuDescriptor descriptor)
        return false;
      return Context.Configuration.MasklessMap.GetScuuIndependentSmuDescriptors().IndexOf(descriptor) < 0;
    }

    static void Fallback(object sender, EventArgs args) { }

  }

}
