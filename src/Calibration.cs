/*
 * Runs instrument calibration on a background thread, either item by item over the CalibrationItem
 * set or through the RegularCalibration automation, which calls back into the private Calibrate
 * overload. A start is refused while the previous thread is alive or while another caller holds
 * the calibration mutex. Two AutoResetEvents signal running-state changes and result updates
 * raised by the items. A worker exception is stored and rethrown by the next ThrowRuntimeException
 * call, and Abort dispatches to whichever abort method the current run installed.
 */
using Ag = Agilent.B1500.Instrumentation.Models.TalroBex;
using Spa = Agilent.B1500.Instrumentation.Models.Spa;
using Generic = Agilent.B1500.Instrumentation.Models.Generic;
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using System.Threading;
	using Agilent.B1500.Library;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

	public class Calibration
		: Setup, ICalibration, Spa.Functions.ICalibration, IDisposable
	{
		private CalibrationItem[] items;
		private AutoResetEvent stateChanged;
		private AutoResetEvent resultUpdated;
		private Mutex calibrationMutex;
		/// <summary>
		/// An unstarted thread on the empty Fallback makes IsAlive false before the first run, with
		/// no null check needed.
		/// </summary>
		private Thread calibration;
		/// <summary>
		/// Volatile because the worker writes it and other threads read it without a lock.
		/// </summary>
		private volatile bool calibrating;
		private Mutex abortionMutex;
		private AbortionMethod abortionMethod;
		/// <summary>
		/// Read by the worker loop between items, so an abort takes effect before the next item
		/// starts.
		/// </summary>
		private volatile bool aborting;
		private RegularCalibration automation;
		private PortControl portControl;

		/// <summary>
		/// Holds the worker's failure until ThrowRuntimeException reports and clears it; reset at
		/// each start.
		/// </summary>
		private Exception exception;

		public Calibration(ISetupContext context)
			: base(context)
		{
			items = CalibrationItem.CreateFullSet(context);
			foreach (CalibrationItem item in items)
			{
				item.Updated += new EventHandler(AssertResultUpdate);
			}
			stateChanged = new AutoResetEvent(false);
			resultUpdated = new AutoResetEvent(false);
			calibrationMutex = new Mutex();
			calibration = new Thread(Fallback);
			calibrating = false;
			abortionMutex = new Mutex();
			abortionMethod = new AbortionMethod(AbortItemizedCalibration);
			aborting = false;
			automation = new RegularCalibration(context, Calibrate, items);
			portControl = new PortControl(context);

			exception = null;

			syncSmuZeroCancel = new object();
			smuZeroCancel = null;

			try
			{
				// Loads results already stored on the instrument into the items; offline
				// construction skips this.
				ExecWithCuioLockContext(new ExecFunc(QueryLastResults));
			}
			catch (OfflineOperationException)
			{
				// ignore here
			}
		}

		~Calibration()
		{
			Dispose(false);
		}
		public int Count
		{
			get
			{
				return items.Length;
			}
		}
		public bool SmuCalibrationExtended
		{
			get
			{
				return TestExtendedSmuCalibration();
			}
			set
			{
				ExtendSmuCalibration(value);
			}
		}
		public ICalibrationItem this[int index]
		{
			get
			{
				return items[index];
			}
		}
		public bool Calibrating
		{
			get
			{
				return calibrating;
			}
		}
		public AutoResetEvent StateChanged
		{
			get
			{
				return stateChanged;
			}
		}
		public AutoResetEvent ResultUpdated
		{
			get
			{
				return resultUpdated;
			}
		}
		IRegularCalibration ICalibration.Automation
		{
			get
			{
				return Automation;
			}
		}
		Spa.Functions.IRegularCalibration Spa.Functions.ICalibration.Automation
		{
			get
			{
				return Automation;
			}
		}
		public RegularCalibration Automation
		{
			get
			{
				return automation;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private object syncSmuZeroCancel;
		private SmuZeroCancel smuZeroCancel;
		public void Associate(SmuZeroCancel smuZeroCancel)
		{
			lock (syncSmuZeroCancel)
			{
				this.smuZeroCancel = smuZeroCancel;
			}
		}
		public override void SetUp()
		{
			Calibrate();
		}
		public bool Calibrate()
		{
			// A zero-timeout wait makes a concurrent start or Dispose holding the mutex return
			// false at once instead of blocking.
			if (calibrationMutex.WaitOne(TimeSpan.Zero, false))
			{
				try
				{
					if (calibration.IsAlive)
					{
						return false;
					}
					// Abort is pointed at the item-wise method, and the abort flag and stored
					// exception are reset before the thread starts.
					abortionMethod = new AbortionMethod(AbortItemizedCalibration);
					aborting = false;
					exception = null;
					calibration = new Thread(InvokeItemizedCalibration);
					calibration.Start();
					return true;
				}
				finally
				{
					calibrationMutex.ReleaseMutex();
				}
			}
			else
			{
				return false;
			}
		}
		public void Abort()
		{
			// A concurrent Abort returns at once; an abort already in progress, or no running
			// thread, makes this a no-op.
			if (abortionMutex.WaitOne(TimeSpan.Zero, false))
			{
				try
				{
					if (aborting || (!calibration.IsAlive))
					{
						return;
					}
					aborting = true;
					abortionMethod();
				}
				finally
				{
					abortionMutex.ReleaseMutex();
				}
			}
			else
			{
				return;
			}
		}
		public void ThrowRuntimeException()
		{
			try
			{
				// Throwing inside try still runs finally, so each stored exception is reported
				// once.
				if (exception != null)
				{
					throw exception;
				}
				Context.Cuio.AssertOnline();
			}
			finally
			{
				exception = null;
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Unlike the starts, this waits without a timeout, so no new run can begin
					// during shutdown.
					calibrationMutex.WaitOne();
					try
					{
						if (calibration.IsAlive)
						{
							// Abort stops the worker between items and on the instrument; Join
							// waits so the handles closed below are not used by the worker afterwards.
							Abort();
							calibration.Join();
						}
					}
					catch (ThreadStateException)
					{
						// ignore here
					}
					finally
					{
						calibrationMutex.ReleaseMutex();
					}
				}
				catch (ObjectDisposedException)
				{
					// ignore here
				}
				automation.Dispose();
				calibrationMutex.Close();
				abortionMutex.Close();
				resultUpdated.Close();
				stateChanged.Close();
			}
		}
		private void QueryLastResults()
		{
			// Queries all slots with Execution off, and the parsed reply is reflected into every
			// item.
			CalQ calQ = new CalQ();
			calQ.Slot = Slot.All;
			calQ.Execution = Switch.Off;
			Context.Cuio.Write(calQ);
			ReflectResults(CalQR.Parse(Context.Cuio.ReadAsString()));
		}
		private bool TestExtendedSmuCalibration()
		{
			foreach (CalibrationItem item in items)
			{
				// True if any SMU-targeted item is extended; false when none exist.
				if (item.Target is ISmuDescriptor && item.Extended)
				{
					return true;
				}
			}
			return false;
		}
		private void ExtendSmuCalibration(bool extended)
		{
			foreach (CalibrationItem item in items)
			{
				if (item.Target is ISmuDescriptor)
				{
					item.Extended = extended;
				}
			}
		}
		private void InvokeItemizedCalibration()
		{
			// Calibrating is raised before any work and lowered in finally, so stateChanged
			// waiters see both edges even after a failure.
			AssertCalibrating(true);
			try
			{
				ClearResults();
				try
				{
					for (int index = 0; ((index < items.Length) && (!aborting)); index++)
					{
						// Disabled items are skipped; the zero cancel for an enabled item's target
						// is cleared before that item calibrates.
						if (items[index].Enabled)
						{
							ClearSmuZeroCancel(items[index].Target);
							items[index].Calibrate();
						}
					}
				}
				finally
				{
					// Ports return to idle even when an item throws or the run is aborted.
					portControl.Idle();
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			finally
			{
				AssertCalibrating(false);
			}
		}
		private void AbortItemizedCalibration()
		{
			foreach (CalibrationItem item in items)
			{
				item.Abort();
			}
		}
		private void Calibrate(RegularCalibration cal)
		{
			if (calibrationMutex.WaitOne(TimeSpan.Zero, false))
			{
				try
				{
					if (calibration.IsAlive)
					{
						return;
					}
					// Regular runs install the automation's abort instead of the item-wise one.
					abortionMethod = new AbortionMethod(AbortRegularCalibration);
					aborting = false;
					exception = null;
					calibration = new Thread(InvokeRegularCalibration);
					calibration.Start();
				}
				finally
				{
					calibrationMutex.ReleaseMutex();
				}
			}
			else
			{
				return;
			}
		}
		private void InvokeRegularCalibration()
		{
			AssertCalibrating(true);
			try
			{
				// Zero cancel is cleared for all targets here, since the automation decides which
				// items run.
				ClearSmuZeroCancel();
				ClearResults();
				try
				{
					automation.Calibrate();
				}
				finally
				{
					portControl.Idle();
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			finally
			{
				AssertCalibrating(false);
			}
		}
		private void AbortRegularCalibration()
		{
			automation.Abort();
		}
		private void AssertCalibrating(bool calibrating)
		{
			this.calibrating = calibrating;
			stateChanged.Set();
		}
		private void AssertResultUpdate(object sender, EventArgs args)
		{
			resultUpdated.Set();
		}
		private void ClearResults()
		{
			foreach (CalibrationItem item in items)
			{
				// The handler is detached during Clear so per-item Updated events do not each set
				// resultUpdated; one Set follows the loop. Removal works because delegates with
				// the same target and method compare equal.
				item.Updated -= new EventHandler(AssertResultUpdate);
				item.Clear();
				item.Updated += new EventHandler(AssertResultUpdate);
			}
			resultUpdated.Set();
		}
		private void ReflectResults(CalQR calQR)
		{
			foreach (CalibrationItem item in items)
			{
				item.Updated -= new EventHandler(AssertResultUpdate);
				item.Reflect(calQR);
				item.Updated += new EventHandler(AssertResultUpdate);
			}
			resultUpdated.Set();
		}
		private void ClearSmuZeroCancel()
		{
			lock (syncSmuZeroCancel)
			{
				if (smuZeroCancel != null)
				{
					smuZeroCancel.Clear();
				}
			}
		}
		private void ClearSmuZeroCancel(Agilent.B1500.DataModels.IDescriptor target)
		{
			lock (syncSmuZeroCancel)
			{
				if (smuZeroCancel != null)
				{
					smuZeroCancel.Clear(target);
				}
			}
		}
		/// <summary>
		/// Body of the placeholder thread only; it is never started.
		/// </summary>
		private static void Fallback()
		{
		}
		private delegate void AbortionMethod();
	}
}
