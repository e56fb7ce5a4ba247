/*
 * Runs and tracks an instrument correction measurement for one CMU channel. Preset stores the
 * averaging options, and Start launches a worker thread that presets the port, sends the averaging
 * command and the correction query, and polls for a result code. When the result is Completed, it
 * reads every correction datum into the shared CmuCorrectionData. One mutex guards each public
 * state change, and most operations either do nothing or throw while the worker is alive. The
 * applied flag, the time stamp and the StateChanged event report the outcome, and an exception
 * raised on the worker is kept until ThrowRuntimeException rethrows it.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using System;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;
using ObjectModels = Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	[XmlRoot("CmuCorrection", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public abstract class CmuCorrection : Setup, ICmuCorrection, ICmuCalibrationConsole, IDisposable
	{
		private const double oscLevel = 0.125d;

		/// <summary>
		/// Read timeout for each poll in PerformCorrection; each expiry gives the loop a chance to
		/// see the aborting flag.
		/// </summary>
		private const int timeout = 100;

		private Cmu target;

		private Acv acv;

		/// <summary>
		/// Time stamp of the correction this object measured; DateTime.MaxValue marks none, which
		/// makes Applicable false for any earlier data time.
		/// </summary>
		private DateTime time;

		private CmuCorrectionData data;

		private CmuCorrectionOption option;

		/// <summary>
		/// Volatile because the worker thread writes it while callers read it.
		/// </summary>
		private volatile bool applied;

		/// <summary>
		/// Serializes every state-changing public method against the others.
		/// </summary>
		private Mutex stateMutex;

		private AutoResetEvent stateChanged;

		/// <summary>
		/// Starts as a never-started thread over Fallback, so IsAlive is false until Start replaces
		/// it.
		/// </summary>
		private Thread correction;

		private volatile bool correcting;

		private volatile bool aborting;

		private volatile CorrQR.Codes status;

		/// <summary>
		/// Set by the worker when it fails; cleared by Start and by ThrowRuntimeException.
		/// </summary>
		private Exception exception;

		protected abstract DCorr StandardCommand
		{
			get;
		}

		protected abstract CorrSt SwitchCommand
		{
			get;
		}

		protected abstract CorrQ CorrectionQuery
		{
			get;
		}

		/// <summary>
		/// Invariant culture lets the time round-trip through XML regardless of locale.
		/// </summary>
		public string TimeIO
		{
			get
			{
				return time.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				time = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		[XmlIgnore]
		public ITwoElementsModel Standard
		{
			get
			{
				return GetStandard();
			}
			set
			{
				SetStandard(value);
			}
		}

		[XmlIgnore]
		public ITwoElementsModel[] Standards
		{
			get
			{
				// Copies into an interface-typed array, so callers get a fresh array on every
				// read.
				TwoElementsModel[] standards = GetStandards();
				ITwoElementsModel[] models = new ITwoElementsModel[standards.Length];
				standards.CopyTo(models, 0);
				return models;
			}
		}

		/// <summary>
		/// True when the stored data are at least as new as this object's correction; right after
		/// GetCorrectionData, time equals data.Time, so it is true, while data from FixUp with an
		/// older Time make it false.
		/// </summary>
		[XmlIgnore]
		public bool Applicable => !(time > data.Time);

		public bool Applied
		{
			get
			{
				return applied;
			}
			set
			{
				applied = value;
			}
		}

		[XmlIgnore]
		public bool InProgress => correcting;

		[XmlIgnore]
		public AutoResetEvent StateChanged => stateChanged;

		protected abstract TwoElementsModel GetStandard();

		protected abstract void SetStandard(ITwoElementsModel model);

		protected abstract TwoElementsModel[] GetStandards();

		protected abstract CmuCalibrationFailedException CreateFailedException();

		protected abstract CmuCalibrationFailedException CreateFailedException(NlsException e);

		protected CmuCorrection(Cmu target, CmuCorrectionData data)
		{
			Throw.ForNullArgs(target, data);
			this.target = target;
			acv = new Acv();
			acv.Channel = target.Channel;
			// The AC level used during the correction measurement.
			acv.ACLevel = oscLevel;
			time = DateTime.MaxValue;
			this.data = data;
			option = new CmuCorrectionOption();
			applied = false;
			stateMutex = new Mutex();
			stateChanged = new AutoResetEvent(initialState: false);
			correction = new Thread(Fallback);
			correcting = false;
			aborting = false;
			status = CorrQR.Codes.Completed;
			exception = null;
		}

		/// <summary>
		/// Waits for the worker under the mutex before closing the handles; on a repeated call,
		/// WaitOne on the closed mutex throws ObjectDisposedException, which skips the wait.
		/// </summary>
		public void Dispose()
		{
			try
			{
				stateMutex.WaitOne();
				try
				{
					try
					{
						if (correction.IsAlive)
						{
							// The flag ends the background measurement at its next read timeout;
							// ThreadStateException is ignored if the thread has already stopped.
							aborting = true;
							correction.Join();
						}
					}
					catch (ThreadStateException)
					{
					}
				}
				finally
				{
					stateMutex.ReleaseMutex();
				}
			}
			catch (ObjectDisposedException)
			{
			}
			stateChanged.Close();
			stateMutex.Close();
		}

		/// <summary>
		/// Rebinds to another CMU and data set and moves every command to the new channel; this
		/// throws while a measurement is running.
		/// </summary>
		public CmuCorrection FixUp(Cmu cmu, CmuCorrectionData data)
		{
			Throw.ForNullArgs(cmu, data);
			stateMutex.WaitOne();
			try
			{
				if (correction.IsAlive)
				{
					throw new InvalidOperationException();
				}
				target = cmu;
				this.data = data;
				FixChannel();
				return this;
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		public void Preset(CmuCorrectionOption option)
		{
			Throw.ForNullArgs(option);
			stateMutex.WaitOne();
			try
			{
				if (correction.IsAlive)
				{
					throw new InvalidOperationException();
				}
				this.option = option;
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Does nothing if a measurement is already running; otherwise it clears the abort flag and
		/// any stored exception left by the previous run.
		/// </summary>
		public void Start()
		{
			stateMutex.WaitOne();
			try
			{
				if (!correction.IsAlive)
				{
					aborting = false;
					exception = null;
					correction = new Thread(InvokeCorrection);
					correction.Start();
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Blocks until the worker ends; Join on the unstarted placeholder thread throws
		/// ThreadStateException, which is ignored. The flag stays set until the next Start.
		/// </summary>
		public void Abort()
		{
			stateMutex.WaitOne();
			try
			{
				aborting = true;
				try
				{
					correction.Join();
				}
				catch (ThreadStateException)
				{
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Sends the standard definition and then clears time and applied, so Applicable stays
		/// false until a new correction is measured.
		/// </summary>
		public void ApplyStandard()
		{
			stateMutex.WaitOne();
			try
			{
				if (!correction.IsAlive)
				{
					base.Context.Cuio.Write(StandardCommand);
					ThrowOnError();
					time = DateTime.MaxValue;
					applied = false;
					stateChanged.Set();
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Resends the standard definition without touching the correction state.
		/// </summary>
		public void RestoreStandard()
		{
			stateMutex.WaitOne();
			try
			{
				if (!correction.IsAlive)
				{
					base.Context.Cuio.Write(StandardCommand);
					ThrowOnError();
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Brings the instrument's switch back in line with the stored state; if switching on fails
		/// with SetupException, it switches off and reports applied as false.
		/// </summary>
		public void Restore()
		{
			stateMutex.WaitOne();
			try
			{
				if (!correction.IsAlive)
				{
					if (Applicable && applied)
					{
						try
						{
							ApplyCorrection();
						}
						catch (SetupException)
						{
							CancelCorrection();
							applied = false;
							stateChanged.Set();
						}
					}
					else
					{
						CancelCorrection();
						if (applied)
						{
							applied = false;
							stateChanged.Set();
						}
					}
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Sends a switch command only when the requested state differs from applied, and raises
		/// StateChanged only on an actual change.
		/// </summary>
		public void Apply(bool cond)
		{
			stateMutex.WaitOne();
			try
			{
				if (!correction.IsAlive)
				{
					if (cond)
					{
						if (!applied)
						{
							ApplyCorrection();
							applied = true;
							stateChanged.Set();
						}
					}
					else if (applied)
					{
						CancelCorrection();
						applied = false;
						stateChanged.Set();
					}
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Rethrows the worker's exception at most once, because the finally block clears it even
		/// when it throws.
		/// </summary>
		public void ThrowRuntimeException()
		{
			try
			{
				if (exception != null)
				{
					throw exception;
				}
			}
			finally
			{
				exception = null;
			}
		}

		public override void SetUp()
		{
			Apply(cond: true);
		}

		/// <summary>
		/// Keeps the AC level command and all three subclass commands on the target's channel;
		/// subclasses call it after creating their command objects.
		/// </summary>
		protected void FixChannel()
		{
			Channel channel = target.Channel;
			acv.Channel = channel;
			StandardCommand.Channel = channel;
			SwitchCommand.Channel = channel;
			CorrectionQuery.Channel = channel;
		}

		private void ApplyCorrection()
		{
			SwitchCommand.Mode = Switch.On;
			base.Context.Cuio.Write(SwitchCommand);
			ThrowOnError();
		}

		/// <summary>
		/// Waits for the instrument to finish instead of checking its error state, as
		/// ApplyCorrection does.
		/// </summary>
		private void CancelCorrection()
		{
			SwitchCommand.Mode = Switch.Off;
			base.Context.Cuio.Write(SwitchCommand);
			WaitForCompletion();
		}

		/// <summary>
		/// Worker body; every exception ends up in the exception field rather than escaping the
		/// thread, and StateChanged fires on entry and exit.
		/// </summary>
		private void InvokeCorrection()
		{
			correcting = true;
			stateChanged.Set();
			try
			{
				status = CorrQR.Codes.Completed;
				// Clears stale errors and responses so the reads below see only replies to this
				// run.
				base.Context.Cuio.ClearError();
				base.Context.Cuio.ClearBuffer();
				PresetTargetPort();
				try
				{
					ExecFunc exec = delegate
					{
						if (PerformCorrection())
						{
							GetCorrectionData();
						}
						else
						{
							applied = false;
							time = DateTime.MaxValue;
						}
					};
					try
					{
						ExecWithCuioLockContext(exec);
					}
					catch (CmuCalibrationFailedException)
					{
						// A failed measurement invalidates any earlier correction before the outer
						// catch stores the exception.
						applied = false;
						time = DateTime.MaxValue;
						throw;
					}
				}
				finally
				{
					// Returns the port to idle on every outcome, including failure and abort.
					new PortControl(base.Context).Idle();
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			finally
			{
				correcting = false;
				stateChanged.Set();
			}
		}

		private void PresetTargetPort()
		{
			base.Context.Cuio.Write(new Cn(target.Channel));
			base.Context.Cuio.Write(new In(target.Channel));
			base.Context.Cuio.Write(acv);
			ThrowOnError();
		}

		/// <summary>
		/// Returns true on Completed and throws a subclass exception on Failed, with the
		/// instrument's error wrapped when it is an NlsException. Other codes keep polling, and a
		/// read timeout ends the loop with false only once aborting is set.
		/// </summary>
		private bool PerformCorrection()
		{
			base.Context.Cuio.Write(CreateAveragingCommand());
			base.Context.Cuio.ClearBuffer();
			base.Context.Cuio.Write(CorrectionQuery);
			while (true)
			{
				try
				{
					CorrQR result = CorrQR.Parse(base.Context.Cuio.ReadAsString(timeout));
					status = result.Code;
					switch (status)
					{
					case CorrQR.Codes.Completed:
						return true;
					case CorrQR.Codes.Failed:
						try
						{
							ThrowOnError();
						}
						catch (NlsException e)
						{
							throw CreateFailedException(e);
						}
						catch (Exception)
						{
							throw CreateFailedException();
						}
						break;
					}
				}
				catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
				{
					if (aborting)
					{
						status = CorrQR.Codes.Aborted;
						// Sends the abort command and drops pending output so that later reads
						// start clean.
						base.Context.Cuio.WriteAb();
						base.Context.Cuio.ClearBuffer();
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the entry count and then each entry by 1-based index; for a count of 3, indices 1,
		/// 2 and 3 fill responses[0..2]. A negative count gives an empty array and no queries.
		/// </summary>
		private void GetCorrectionData()
		{
			base.Context.Cuio.ClearBuffer();
			CorrLQ countQuery = new CorrLQ(target.Channel, 0);
			base.Context.Cuio.Write(countQuery);
			int count = base.Context.Cuio.ReadAsInt();
			CorrDtQ dataQuery = new CorrDtQ(target.Channel, 1);
			CorrDtQR[] responses = new CorrDtQR[(count >= 0) ? count : 0];
			for (int i = 0; i < count; i++)
			{
				if (aborting)
				{
					// An abort sends ClCorr Restore and returns without storing anything, so data,
					// time and applied keep their earlier values.
					base.Context.Cuio.Write(new ClCorr(target.Channel, ClCorr.Modes.Restore));
					return;
				}
				dataQuery.Index = i + 1;
				base.Context.Cuio.Write(dataQuery);
				responses[i] = CorrDtQR.Parse(base.Context.Cuio.ReadCsvAsStringArray());
			}
			// The returned stamp equals data.Time, which makes Applicable true.
			time = data.Set(target.Channel, responses);
			applied = true;
		}

		/// <summary>
		/// An option outside Plc and Auto gives an ActAuto with its default coefficient.
		/// </summary>
		private Act CreateAveragingCommand()
		{
			switch (option.AveragingOpt)
			{
			case CmuCorrectionOption.AveragingOpts.Plc:
				return new ActPlc
				{
					Coeff = option.PlcAveraging.Coeff
				};
			case CmuCorrectionOption.AveragingOpts.Auto:
				return new ActAuto
				{
					Coeff = option.AutoAveraging.Coeff
				};
			default:
				return new ActAuto();
			}
		}

		/// <summary>
		/// Body of the placeholder thread, which is never started.
		/// </summary>
		private static void Fallback()
		{
		}
	}
}
