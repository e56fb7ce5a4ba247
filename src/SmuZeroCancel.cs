/*
 * Runs a zero-cancel measurement for a fixed set of items on a background thread and lets callers
 * start, abort, wait for and dispose of it. Measure starts a new thread under a mutex, and that
 * thread works through each Zeros value in turn, measuring every subjected item for it through the
 * Cuio lock context. Abort sets a flag that is checked before each item and calls the items' own
 * Abort. When the thread ends, it idles the ports, stores any exception for ThrowRuntimeException,
 * clears Measuring and signals StateChanged.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class SmuZeroCancel : Setup, Spa.Functions.ServiceInterface.ISmuZeroCancel, Spa.Functions.ISmuZeroCancel, IDisposable
    {
        private readonly SmuZeroCancelItem[] items;

        private AutoResetEvent stateChanged;
        private Mutex measurementMutex;
        private Thread measurement;
        private volatile bool measuring;
        private Mutex abortionMutex;
        private AbortionMethod abortionMethod;
        private volatile bool aborting;
        private PortControl portControl;
        private Exception exception;

        private delegate void AbortionMethod();

        public SmuZeroCancel(ISetupContext context)
            : base(context)
        {
            this.items = SmuZeroCancelItem.CreateFullSet(context);
            this.stateChanged = new AutoResetEvent(false);
            this.measurementMutex = new Mutex();
            // An unstarted placeholder thread lets Abort and Dispose read IsAlive, which is false
            // here, before any Measure call.
            this.measurement = new Thread(SmuZeroCancel.Fallback);
            this.measuring = false;
            this.abortionMutex = new Mutex();
            this.abortionMethod = this.AbortMeasurement;
            this.aborting = false;
            this.portControl = new PortControl(context);
            this.exception = null;
        }

        ~SmuZeroCancel()
        {
            // The finalizer passes false, which closes nothing, so the mutexes and the event are
            // released only through Dispose.
            this.Dispose(false);
        }

        public Int32 Count
        {
            get
            {
                return this.items.Length;
            }
        }

        public Spa.Functions.ServiceInterface.ISmuZeroCancelItem this[Int32 index]
        {
            get
            {
                return this.items[index];
            }
        }

        public Boolean Measuring
        {
            get
            {
                return this.measuring;
            }
        }

        /// <summary>
        /// Signalled only when a run ends, not when one starts. Being an AutoResetEvent, each
        /// signal releases one waiter and then resets.
        /// </summary>
        public AutoResetEvent StateChanged
        {
            get
            {
                return this.stateChanged;
            }
        }

        public Spa.Functions.ServiceInterface.ISmuZeroCancelItem[] ToArray()
        {
            Spa.Functions.ServiceInterface.ISmuZeroCancelItem[] array = new Spa.Functions.ServiceInterface.ISmuZeroCancelItem[this.items.Length];
            for (Int32 i = 0; i < array.Length; i++)
            {
                array[i] = this.items[i];
            }
            return array;
        }

        public Spa.Functions.ServiceInterface.ISmuZeroCancelItem[] GetAvailableItems()
        {
            List<Spa.Functions.ServiceInterface.ISmuZeroCancelItem> list = new List<Spa.Functions.ServiceInterface.ISmuZeroCancelItem>();
            for (Int32 i = 0; i < this.items.Length; i++)
            {
                SmuZeroCancelItem item = this.items[i];
                // Items whose Failed flag is set are left out, and each call returns a new array.
                if (!item.Failed)
                {
                    list.Add(item);
                }
            }
            return list.ToArray();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Clear()
        {
            lock (this.items)
            {
                for (Int32 i = 0; i < this.items.Length; i++)
                {
                    this.items[i].Clear();
                }
            }
        }

        public void Clear(IDescriptor target)
        {
            lock (this.items)
            {
                for (Int32 i = 0; i < this.items.Length; i++)
                {
                    // Only the first item whose Target equals the given descriptor is cleared, and
                    // a descriptor matching none clears nothing.
                    if (this.items[i].Target.Equals(target))
                    {
                        this.items[i].Clear();
                        break;
                    }
                }
            }
        }

        public override void SetUp()
        {
            this.Measure();
        }

        public Boolean Measure()
        {
            // A zero timeout makes this a try-lock: if another thread is inside Measure, this call
            // returns false at once instead of waiting.
            if (this.measurementMutex.WaitOne(TimeSpan.Zero, false))
            {
                try
                {
                    // A run still in progress is not restarted. The caller gets false and the
                    // running thread keeps its state. A run that has signalled its end may still
                    // be leaving its thread, so the measuring flag is asked, not the thread.
                    if (this.measuring)
                    {
                        return false;
                    }
                    this.abortionMethod = this.AbortMeasurement;
                    this.aborting = false;
                    this.exception = null;
                    this.measurement = new Thread(this.InvokeMeasurement);
                    // Measuring is set before Start, so it is already true when Measure returns
                    // true, and a second call sees the run at once.
                    this.AssertMeasuring(true);
                    this.measurement.Start();
                    return true;
                }
                finally
                {
                    this.measurementMutex.ReleaseMutex();
                }
            }
            return false;
        }

        public void Abort()
        {
            // This is also a try-lock, so a concurrent Abort returns without acting. A repeated
            // Abort, or one with no live thread, does nothing.
            if (this.abortionMutex.WaitOne(TimeSpan.Zero, false))
            {
                try
                {
                    if (this.aborting || !this.measurement.IsAlive)
                    {
                        return;
                    }
                    // The flag makes the measuring thread return before its next item, and
                    // abortionMethod calls Abort on every item so the one in progress can stop
                    // too.
                    this.aborting = true;
                    this.abortionMethod();
                }
                finally
                {
                    this.abortionMutex.ReleaseMutex();
                }
            }
        }

        public void ThrowRuntimeException()
        {
            try
            {
                // A stored exception is thrown only once, because the finally clears it. With none
                // stored, the Cuio is checked to be online.
                if (this.exception != null)
                {
                    throw this.exception;
                }
                this.Context.Cuio.AssertOnline();
            }
            finally
            {
                this.exception = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Waiting without a timeout keeps Measure from starting a new run while
                    // disposal checks the thread. The measuring thread never takes this mutex, so
                    // Join cannot deadlock on it.
                    this.measurementMutex.WaitOne();
                    try
                    {
                        if (this.measurement.IsAlive)
                        {
                            // Abort stops the run as a user's abort does. Join makes sure it has
                            // ended before the handles are closed.
                            this.Abort();
                            this.measurement.Join();
                        }
                    }
                    catch (ThreadStateException)
                    {
                    }
                    finally
                    {
                        this.measurementMutex.ReleaseMutex();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                // A repeated Dispose finds the mutex already closed, and the swallowed
                // ObjectDisposedException lets these calls still run.
                this.measurementMutex.Close();
                this.abortionMutex.Close();
                this.stateChanged.Close();
            }
        }

        private void InvokeMeasurement()
        {
            try
            {
                try
                {
                    // Enum.GetValues returns the Zeros values in ascending order of their numbers,
                    // so each value is finished on all subjected items before the next one begins.
                    var zeros = (SmuZeroCancelItem.Zeros[])Enum.GetValues(typeof(SmuZeroCancelItem.Zeros));
                    for (Int32 i = 0; i < zeros.Length; i++)
                    {
                        Setup.ExecFunc func = null;
                        for (Int32 j = 0; j < this.items.Length; j++)
                        {
                            if (this.aborting)
                            {
                                return;
                            }
                            if (this.items[j].Subjected)
                            {
                                if (func == null)
                                {
                                    // The lambda captures the loop variables i and j, not their
                                    // values. The one delegate built per Zeros value therefore
                                    // reads the current j each time it runs and measures the item
                                    // that j then indexes.
                                    func = () => this.items[j].Measure(zeros[i]);
                                }
                                this.ExecWithCuioLockContext(func);
                            }
                        }
                    }
                }
                finally
                {
                    // Ports are idled whether the loop completes, returns on abort or throws.
                    this.portControl.Idle();
                }
            }
            catch (Exception e)
            {
                // The exception is kept for ThrowRuntimeException instead of being lost with the
                // thread.
                this.exception = e;
            }
            finally
            {
                // This runs last in every case, so Measuring turns false and StateChanged is
                // signalled even after an abort or an error.
                this.AssertMeasuring(false);
            }
        }

        private void AbortMeasurement()
        {
            foreach (SmuZeroCancelItem item in this.items)
            {
                item.Abort();
            }
        }

        private void AssertMeasuring(Boolean measuring)
        {
            this.measuring = measuring;
            if (!measuring)
            {
                this.stateChanged.Set();
            }
        }

        /// <summary>
        /// Empty body for the placeholder thread made by the constructor.
        /// </summary>
        private static void Fallback()
        {
        }
    }
}
