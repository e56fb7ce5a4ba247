/*
 * Runs a per-unit diagnosis on a background thread and lets callers watch it through two
 * auto-reset events. The constructor builds one main-frame item and one item per module slot that
 * has resources. Diagnose, Recover and QueryLastResults each take the diagnosis mutex without
 * waiting, and return false if it is held or the diagnosis thread is still alive. Abort sets a
 * flag that the worker loop and the running item both poll. Worker exceptions are stored for
 * ThrowRuntimeException, and Dispose aborts and joins a running thread before closing the handles.
 */
using System;
using System.Collections;
using System.Threading;
using ModuleSlot = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ModuleSlot;
using Setup = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.Setup;
using TstQ = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.TstQ;
using TstQR = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.TstQR;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{

  public class UnitDiagnosis : Setup, IUnitDiagnosis, IDisposable
  {

    /// <summary>
    /// timeout goes to each read; pollingSpan is the milliseconds slept after a read times out.
    /// </summary>
    const int timeout = 50;
    const int pollingSpan = 1000;

    ArrayList items;
    AutoResetEvent stateChanged;
    AutoResetEvent resultUpdated;
    Mutex diagnosisMutex;
    Thread diagnosis;
    /// <summary>
    /// Volatile because the worker thread writes it while caller threads read it, and the reverse
    /// for aborting.
    /// </summary>
    volatile bool diagnosing = false;
    Mutex abortionMutex;
    volatile bool aborting = false;
    TstQ tstQ;
    PortControl portControl;
    Exception exception = null;
    SmuZeroCancel smuZeroCancel = null;

    public UnitDiagnosis(ISetupContext context)
        : base(context)
    {
      this.items = new ArrayList();
      this.items.Add(UnitDiagnosisItem.CreateGnduItem(context));
      foreach (ModuleSlot slot in Intrinsics.ModuleSlot.Enumerate())
      {
        IResourceDescriptorSet set = GetResourceDescriptorsFromSlot(context, slot);
        // Slots with no descriptors get no item. A slot with descriptors A and B gets one item
        // targeting "A,B", with slot, model and revision taken from A.
        if (set.Count == 0)
          continue;
        UnitDiagnosisItem item = set.Count == 1
          ? new UnitDiagnosisItem(context, set[0])
          : new UnitDiagnosisItem(context, set[0], Concatenate(set));
        // Each item's result changes are forwarded as a resultUpdated signal.
        item.Updated += AssertResultUpdate;
        items.Add(item);
      }
      stateChanged = new AutoResetEvent(false);
      resultUpdated = new AutoResetEvent(false);
      diagnosisMutex = new Mutex();
      // Placeholder thread with an empty body that is not started, so diagnosis is never null and
      // IsAlive reads false until the first Diagnose.
      diagnosis = new Thread(Fallback);
      abortionMutex = new Mutex();
      tstQ = new TstQ();
      // Query aimed at all slots, reused by QueryLastResults.
      tstQ.Slot = Intrinsics.Slot.All;
      tstQ.Execution = Switch.Off;
      portControl = new PortControl(context);
    }

    public int Count { get { return items.Count; } }

    public IUnitDiagnosisItem this[int index] { get { return (IUnitDiagnosisItem)items[index]; } }

    public bool Diagnosing { get { return diagnosing; } }

    public AutoResetEvent StateChanged { get { return stateChanged; } }

    public AutoResetEvent ResultUpdated { get { return resultUpdated; } }

    public void Dispose()
    {
      // If the mutex is already closed by an earlier Dispose, WaitOne throws
      // ObjectDisposedException and the closing calls still run.
      try
      {
        // Waits without a timeout, so Dispose blocks until no Diagnose, Recover or
        // QueryLastResults call holds the mutex.
        diagnosisMutex.WaitOne();
        try
        {
          if (diagnosis.IsAlive)
          {
            Abort();
            diagnosis.Join();
          }
        }
        catch (ThreadStateException)
        {
        }
        finally
        {
          diagnosisMutex.ReleaseMutex();
        }
      }
      catch (ObjectDisposedException)
      {
      }
      diagnosisMutex.Close();
      abortionMutex.Close();
      resultUpdated.Close();
      stateChanged.Close();
    }

    public void Associate(SmuZeroCancel smuZeroCancel)
    {
      // The lock keeps this link consistent with ClearSmuZeroCancel running on the worker thread.
      lock (this)
        this.smuZeroCancel = smuZeroCancel;
    }

    public override void SetUp() { Diagnose(); }

    public bool Diagnose()
    {
      // A zero timeout makes a concurrent call return false at once instead of blocking.
      if (diagnosisMutex.WaitOne(TimeSpan.Zero, false))
      {
        try
        {
          if (diagnosis.IsAlive)
            return false;
          // Reset before the new thread starts so an earlier abort or stored exception does not
          // carry over.
          aborting = false;
          exception = null;
          diagnosis = new Thread(InvokeItemizedDiagnosis);
          diagnosis.Start();
          return true;
        }
        finally
        {
          diagnosisMutex.ReleaseMutex();
        }
      }
      else
        return false;
    }

    public void Abort()
    {
      // A concurrent Abort returns immediately; aborting stays set until the next Diagnose, so
      // repeat calls during one run do nothing.
      if (!abortionMutex.WaitOne(TimeSpan.Zero, false))
        return;
      try
      {
        if (aborting || !diagnosis.IsAlive)
          return;
        aborting = true;
        AbortItemizedDiagnosis();
      }
      finally
      {
        abortionMutex.ReleaseMutex();
      }
    }

    public bool Recover()
    {
      if (diagnosisMutex.WaitOne(TimeSpan.Zero, false))
      {
        try
        {
          if (diagnosis.IsAlive)
            return false;
          // Runs synchronously on the caller's thread, unlike Diagnose.
          InvokeItemizedRecovery();
          return true;
        }
        finally
        {
          diagnosisMutex.ReleaseMutex();
        }
      }
      else
        return false;
    }

    public bool QueryLastResults()
    {
      if (diagnosisMutex.WaitOne(TimeSpan.Zero, false))
      {
        try
        {
          if (diagnosis.IsAlive)
            return false;
          // Runs synchronously inside the cuio lock context.
          ExecWithCuioLockContext(InvokeItemizedReflection);
          return true;
        }
        finally
        {
          diagnosisMutex.ReleaseMutex();
        }
      }
      else
        return false;
    }

    public void ThrowRuntimeException()
    {
      try
      {
        // A stored exception is thrown once; finally clears it, so the next call only checks the
        // online state.
        if (exception is not null)
          throw exception;
        Context.Cuio.AssertOnline();
      }
      finally
      {
        exception = null;
      }
    }

    void InvokeItemizedDiagnosis()
    {
      // stateChanged fires at start and end, and Diagnosing reads true for the whole pass.
      AssertDiagnosing(true);
      try
      {
        try
        {
          ClearResults();
          try
          {
            Context.Cuio.Write(new Intrinsics.Cl());
            // aborting is checked between items; the item already running is stopped through its
            // own Abort.
            for (int i = 0; i < items.Count && !aborting; i++)
            {
              UnitDiagnosisItem item = (UnitDiagnosisItem)items[i];
              if (!item.Enabled)
                continue;
              // Clears any linked zero-cancel data for this target before it is diagnosed.
              ClearSmuZeroCancel(item.Target);
              item.Diagnose();
            }
          }
          finally
          {
            // The port control returns to idle even when an item throws, before the exception is
            // stored.
            portControl.Idle();
          }
        }
        catch (Exception e)
        {
          // Stored rather than rethrown, since nothing on this thread would catch it;
          // ThrowRuntimeException surfaces it later.
          exception = e;
        }
      }
      finally
      {
        AssertDiagnosing(false);
      }
    }

    void AbortItemizedDiagnosis()
    {
      foreach (UnitDiagnosisItem item in items)
        item.Abort();
    }

    void InvokeItemizedRecovery()
    {
      // Handlers are detached while items change, so one resultUpdated signal is sent at the end
      // instead of one per item.
      foreach (UnitDiagnosisItem item in items)
        item.Updated -= AssertResultUpdate;
      try
      {
        for (int i = 0; i < items.Count; i++)
        {
          UnitDiagnosisItem item = (UnitDiagnosisItem)items[i];
          // Only items whose last result was Fail are recovered.
          if (!item.TargetUnavailable)
            continue;
          item.Recover();
        }
      }
      finally
      {
        foreach (UnitDiagnosisItem item in items)
          item.Updated += AssertResultUpdate;
        resultUpdated.Set();
      }
    }

    void InvokeItemizedReflection()
    {
      foreach (UnitDiagnosisItem item in items)
        item.Updated -= AssertResultUpdate;
      TstQR tstQR;
      try
      {
        Context.Cuio.ClearBuffer();
        Context.Cuio.Write(tstQ);
        // Each timeout sleeps pollingSpan before the next read, until a response parses.
        while (true)
        {
          try
          {
            tstQR = TstQR.Parse(Context.Cuio.ReadAsString(timeout));
            break;
          }
          catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
          {
            Thread.Sleep(pollingSpan);
          }
        }
        // Each item becomes Pass or Fail depending on whether its slot is in the reply's failed
        // list.
        foreach (UnitDiagnosisItem item in items)
          item.Reflect(tstQR);
      }
      finally
      {
        foreach (UnitDiagnosisItem item in items)
          item.Updated += AssertResultUpdate;
        resultUpdated.Set();
      }
    }

    void AssertDiagnosing(bool diagnosing)
    {
      this.diagnosing = diagnosing;
      stateChanged.Set();
    }

    void AssertResultUpdate(object sender, EventArgs args) { resultUpdated.Set(); }

    void ClearResults()
    {
      foreach (UnitDiagnosisItem item in items)
      {
        // Detached during Clear so clearing all items produces only the single signal below.
        item.Updated -= AssertResultUpdate;
        item.Clear();
        item.Updated += AssertResultUpdate;
      }
      resultUpdated.Set();
    }

    void ClearSmuZeroCancel(IDescriptor target)
    {
      lock (this)
      {
        if (smuZeroCancel is not null)
          smuZeroCancel.Clear(target);
      }
    }

    static IResourceDescriptorSet GetResourceDescriptorsFromSlot(ISetupContext context, ModuleSlot slot)
    {
      ResourceDescriptorSet set = new ResourceDescriptorSet();
      // Scans every descriptor in the maskless map and keeps those whose slot equals the given
      // one.
      ResourceDescriptorSet descriptors = context.Configuration.MasklessMap.GetResourceDescriptors();
      for (int i = 0; i < descriptors.Count; i++)
        if (context.Configuration.MasklessMap[descriptors[i]].Slot.Equals(slot))
          set.Add(descriptors[i]);
      return set;
    }

    static IDescriptor Concatenate(IResourceDescriptorSet set)
    {
      ArrayList list = new ArrayList();
      for (int i = 0; i < set.Count; i++)
        list.Add(set[i].ToString());
      // For example, descriptors A and B give one descriptor named "A,B".
      return new Descriptor(string.Join(",", (string[])list.ToArray(typeof(string))));
    }

    static void Fallback() { }

  }

}
