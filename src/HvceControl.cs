namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using System.Threading;
	using Agilent.B1500.Nls.Logging;
	using Agilent.B1500.Instrumentation.Models.Spa.Functions;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Nls;
	using Agilent.B1500.Library.ServiceInterface;
	using Agilent.B1500.ObjectModels;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
#line 1 "HvceControl.cs.template"

	/// <summary>
	/// The Implementation of HvceControl interface.
	/// This class is auto-generated from the template. Do not edit.
	/// </summary>
	/// <version>$$VERSION$$</version>
	public class HvceControl : Setup, IExternalResourceControl, IHvceControl
	{
		/// <summary>Called when the availability of use is changed.</summary>
		private event EventHandler activeChanged;

		/// <summary>Called before any communication is issued.</summary>
		private event EventHandler commandIssuing;

		/// <summary>Called after any communication is completed.</summary>
		private event EventHandler commandIssued;

		/// <summary>If operable or not.</summary>
		private bool operable;

		/// <summary>Specifies if detection status of control mode is fixed or AUTO.</summary>
		private bool autoDetectionEnabled;

		/// <summary>Configurator of Hvce.</summary>
		private Hvce configurator;

		/// <summary>Event for communication error occurred.</summary>
		private AutoResetEvent communicationErrorOccurred;

		/// <summary>Internal state.</summary>
		private State state;

		/// <summary>Internal state.</summary>
		private enum State
		{
			NotDetected,
			Connected,
			Disconnected
		}

		//region interface methods

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		/// <param name="context">Interface which provides feature to refer other service objects and the configuration.</param>
		public HvceControl(ISetupContext context) : this(context, new HvcePreset())
		{
		}

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		/// <param name="context">Interface which provides feature to refer other service objects and the configuration.</param>
		/// <param name="preset">Immediate settings.</param>
		public HvceControl(ISetupContext context, HvcePreset preset) : base(context)
		{
			Throw.ForNull(preset);
			autoDetectionEnabled = preset.AutoDetectionEnabled;
			configurator = new Hvce(context);
			configurator.Hvcu.Restore(preset.Hvcu);
			configurator.Route.Restore(preset.Route);
			communicationErrorOccurred = new AutoResetEvent(false);
			state = State.NotDetected;
			activeChanged = (object sender, EventArgs args) =>
			{
			};
			commandIssuing = (object sender, EventArgs args) =>
			{
			};
			commandIssued = (object sender, EventArgs args) =>
			{
			};
		}

		/// <summary>Receives notifications when the availability of use is changed.</summary>
		/// <remarks>Notifies the prepared signal reception for use. For example, one is a communication error.</remarks>
		event EventHandler IExternalResourceControl.ActiveChanged
		{
			add
			{
				activeChanged += value;
			}
			remove
			{
				activeChanged -= value;
			}
		}

		/// <summary>Receives notifications before any communication starts.</summary>
		event EventHandler IExternalResourceControl.CommandIssuing
		{
			add
			{
				commandIssuing += value;
			}
			remove
			{
				commandIssuing -= value;
			}
		}

		/// <summary>Receives notifications after all communications are completed.</summary>
		event EventHandler IExternalResourceControl.CommandIssued
		{
			add
			{
				commandIssued += value;
			}
			remove
			{
				commandIssued -= value;
			}
		}

		/// <summary>Gets the interface of the configurator.</summary>
		/// <value>Immutable.</value>
		IHvce IHvceControl.Configurator
		{
			get
			{
				return configurator;
			}
		}

		/// <summary>Concrete class accessor of configuration of <see cref="IHvceControl.AutoDetectionEnabled"/>.</summary>
		/// <value>Valid setting range is [ <c>true</c> | <c>false</c> ].</value>
		bool IHvceControl.AutoDetectionEnabled
		{
			get
			{
				return autoDetectionEnabled;
			}
			set
			{
				autoDetectionEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets value configure <see cref="IHvceControl.AutoDetectionEnabled"/> using Private API's interface.
		/// </summary>
		/// <value>Valid setting range is [ <c>true</c> | <c>false</c> ].</value>
		public bool AutoDetectionEnabled
		{
			get
			{
				return autoDetectionEnabled;
			}
			set
			{
				autoDetectionEnabled = value;
			}
		}

		/// <summary>
		/// Whether set up can be executed or not.
		/// </summary>
		public bool Operable
		{
			get
			{
				return operable;
			}
			set
			{
				operable = value;
			}
		}

		/// <summary>Gets the operational state.</summary>
		string IHvceControl.Status
		{
			get
			{
				switch (state)
				{
					case State.NotDetected:
						return "Not Detected";
					case State.Connected:
						return "Communication Established";
					case State.Disconnected:
						return "Communication Lost";
					default:
						return "Unknown";
				}
			}
		}

		/// <summary>Gets the executability of HVCU self-test.</summary>
		bool IHvceControl.SelfTestExecutable
		{
			get
			{
				if (state != State.Connected)
				{
					return false;
				}
				if (base.Context.Configuration.Hvcus.Count == 0)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>Gets the active or idle state.</summary>
		bool IExternalResourceControl.Active
		{
			get
			{
				return (state == State.Connected);
			}
		}

		/// <summary>Gets a notification object of communication error occurrence.</summary>
		/// <value>The object signals when the communication error is occurred.</value>
		AutoResetEvent Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IExternalResourceControl.CommunicationErrorOccurred
		{
			get
			{
				return communicationErrorOccurred;
			}
		}

		/// <summary>Sets the configuration to the instrument with a guarantee of exclusive.</summary>
		void IHvceControl.Apply()
		{
			ExecWithCuioLockContext(new ExecFunc(this.SetUp));
			Idle();
		}

		/// <summary>Executes HVCU self-test.</summary>
		void IHvceControl.ExecuteSelfTest()
		{
			ExecWithCuioLockContext(new ExecFunc(ExecuteHvcuSelfTest));
			Idle();
		}

		/// <summary>Tests whether the control mode detection is automatic or not.</summary>
		/// <returns>True if it is automatic.</returns>
		public bool TestAutoDetection()
		{
			int mode = QueryDigitalIOControlMode();
			if (DigitalPortMode.DigitalIO.Test(mode))
			{
				return this.autoDetectionEnabled;
			}
			if (DigitalPortMode.HvceControl.Test(mode))
			{
				return true;
			}
			return this.autoDetectionEnabled;
		}

		/// <summary>
		/// Reads the instrument configuration and sets the configuration to the model.
		/// </summary>
		/// <remarks>
		/// This method only manages the configuration information, and does not change the state of the instrument.
		/// </remarks>
		public override void SetUp()
		{
			if (!operable)
			{
				return;
			}
			commandIssuing(this, EventArgs.Empty);
			try
			{
				try
				{
					if (IsDigitalIOControlModeEnabled())
					{
						SetDigitalIOControlMode(DigitalPortMode.HvceControl, Switch.On);
						ThrowOnOnlineError();
						configurator.SetUp();
						Update(State.Connected);
					}
					else
					{
						configurator.TearDown();
						Update(State.NotDetected);
						SetDigitalIOControlMode(DigitalPortMode.HvceControl, Switch.Off);
						ThrowOnOnlineError();
					}
				}
				catch (HvceHvcuSelfTestFailedException)
				{
					Update(State.Connected);
					throw;
				}
				catch (InvalidResourceDescriptorException)
				{
					NotDetected();
					throw;
				}
				catch (SetupException)
				{
					NotDetected();
					throw;
				}
				configurator.ThrowOperableException();
			}
			finally
			{
				commandIssued(this, EventArgs.Empty);
			}
		}

		/// <summary>Aborts the communication state with the instrument.</summary>
		/// <remarks>Called when the exclusive control of CUIO is fails.</remarks>
		void IExternalResourceControl.AbortCommunication()
		{
			Disconnect();
		}

		/// <summary>Aborts the communication state with the instrument.</summary>
		/// <param name="e">
		/// Object containing information about the exception that caused the command to fail.
		/// </param>
		void IExternalResourceControl.AbortCommunication(ExternalResourceCommunicationException e)
		{
			try
			{
				throw e;
			}
			catch (HvceCommunicationException)
			{
				Disconnect();
			}
			catch (MainFrameResetException)
			{
				Disconnect();
			}
			catch (ExternalResourceCommunicationException)
			{
			}
		}

		/// <summary>Preserves  setting to <see cref="HvcePreset"/>.</summary>
		/// <returns>The snapshoot.</returns>
		public HvcePreset Preserve()
		{
			return new HvcePreset(autoDetectionEnabled, configurator.Hvcu.Preserve(), configurator.Route.Preserve());
		}

		/// <summary>Restores the snapshot to this object.</summary>
		/// <param name="preset">Configuration preserved in advance.</param>
		public void Restore(HvcePreset preset)
		{
			Throw.ForNull(preset);
			this.autoDetectionEnabled = preset.AutoDetectionEnabled;
			configurator.Hvcu.Restore(preset.Hvcu);
			configurator.Route.Restore(preset.Route);
		}

		/// <summary>Makes the object invalid.</summary>
		public void Terminate()
		{
			operable = false;
		}

		/// <summary>Makes the object valid.</summary>
		public void Sync()
		{
			operable = true;
		}

		/// <summary>Restores state of constructed before calling.</summary>
		public void Reset()
		{
			operable = false;
		}

		//endregion

		/// <summary>
		/// Updates the chase state of control mode.
		/// </summary>
		/// <param name="state">New state value.</param>
		/// <returns>The state that was set.</returns>
		private State Update(State state)
		{
			try
			{
				return this.state = state;
			}
			finally
			{
				activeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Throws when it is to be a suspended state.
		/// </summary>
		/// <exception cref="HvceCommunicationException">The communication state is suspended.</exception>
		private void ThrowOnOnlineError()
		{
			try
			{
				ThrowOnError();
			}
			catch (OfflineOperationException)
			{
			}
		}

		/// <summary>
		/// Sets the control mode of CUIO digital I/O.
		/// </summary>
		/// <param name="mode">Digital port mode.</param>
		/// <param name="option">Specify whether disconnection and dividing when the digital port mode changes.</param>
		private void SetDigitalIOControlMode(DigitalPortMode mode, Switch option)
		{
			try
			{
				Context.Cuio.Write(new Ermod(mode, option));
			}
			catch (OfflineOperationException)
			{
			}
		}

		/// <summary>
		/// Gets the control mode of CUIO digital I/O.
		/// </summary>
		private int QueryDigitalIOControlMode()
		{
			try
			{
				Context.Cuio.ClearBuffer();
				Context.Cuio.Write(new ErmodQ());
				return ErmodQR.Parse(Context.Cuio.ReadAsString()).Mode;
			}
			catch (OfflineOperationException)
			{
			}
			return 0;
		}

		/// <summary>
		/// Tests if HVCU control mode is enabled.
		/// </summary>
		private bool IsDigitalIOControlModeEnabled()
		{
			return configurator.Hvcu.Enabled;
		}

		/// <summary>
		/// Disconnects from the instrument and makes it offline.
		/// </summary>
		private void Disconnect()
		{
			configurator.TearDown();
			Update(State.Disconnected);
			communicationErrorOccurred.Set();
		}

		/// <summary>
		/// Tears down the configurator and marks the controller as not detected.
		/// </summary>
		private void NotDetected()
		{
			configurator.TearDown();
			SetDigitalIOControlMode(DigitalPortMode.HvceControl, Switch.Off);
			Update(State.NotDetected);
		}

		/// <summary>
		/// Executes HVCU self-test.
		/// </summary>
		private void ExecuteHvcuSelfTest()
		{
			if (!operable)
			{
				return;
			}
			commandIssuing(this, EventArgs.Empty);
			try
			{
				ErhvctstQR.Parse(Context.Cuio.QueryAsString(new ErhvctstQ(), (int) (TimeSpan.FromSeconds(10).TotalMilliseconds)));
				ThrowOnOnlineError();
			}
			finally
			{
				commandIssued(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Makes the instrument back to the idle state.
		/// </summary>
		private void Idle()
		{
			PortControl control = new PortControl(Context);
			control.Idle();
		}
#line default
	}
}
