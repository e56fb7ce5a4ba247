/*
 * Drives the standby switching of the instrument's channel units and holds the per-SMU standby
 * settings it acts on. StandbyOn and StandbyOff lock the Cuio context and rewrite the
 * configuration's port map through SetStandbyOnPorts or SetStandbyOffPorts. They then send queued
 * commands to the ports returned and wait for completion. Each change of the state field raises
 * StandbyStateChanged and sets StateChanged. SetQuery wires the definition's candidate, SMU and
 * availability lookups back to this class, and FixUp aligns a definition with the SMUs the
 * configuration reports.
 */
using System;
using System.Collections;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public class StandbyChannelControl : Setup, Spa.Functions.IStandbyChannelControl, Spa.Functions.ServiceInterface.IStandbyChannelControl
	{
		/// <summary>
		/// Both constructors subscribe Fallback to each of these handler fields, so the direct
		/// Invoke calls and GetInvocationList below never meet a null delegate.
		/// </summary>
		private EventHandler standbyStateChanged;
		private EventHandler commandIssuing;
		private EventHandler commandIssued;

		/// <summary>
		/// Set after every state change; as an AutoResetEvent it releases one waiting thread and
		/// then resets itself.
		/// </summary>
		private AutoResetEvent stateChanged;
		private StandbyStates state;
		private StandbyChannelDefinition definition;
		/// <summary>
		/// Stays null until SetCalibration is called; while null, AssertNotCalibrating skips its
		/// check.
		/// </summary>
		private Calibration calibration;


		public event EventHandler StandbyStateChanged
		{
			add { standbyStateChanged += value; }
			remove { standbyStateChanged -= value; }
		}
		public event EventHandler CommandIssuing
		{
			add { commandIssuing += value; }
			remove { commandIssuing -= value; }
		}
		public event EventHandler CommandIssued
		{
			add { commandIssued += value; }
			remove { commandIssued -= value; }
		}


		/// <summary>
		/// Builds a fresh definition with one assignment per SMU descriptor in the configuration;
		/// the state starts as FullyOff.
		/// </summary>
		public StandbyChannelControl(
			Primitives.ISetupContext context) : base(context)
		{
			stateChanged = new AutoResetEvent(false);
			state = StandbyStates.FullyOff;
			definition = CreateDefinition();
			calibration = null;
			this.StandbyStateChanged += new EventHandler(Fallback);
			this.CommandIssuing += new EventHandler(Fallback);
			this.CommandIssued += new EventHandler(Fallback);
			SetQuery(definition);
		}
		/// <summary>
		/// A null definition throws ArgumentNullException; otherwise FixUp drops assignments for
		/// SMUs no longer present and adds ones for new SMUs.
		/// </summary>
		public StandbyChannelControl(
			Primitives.ISetupContext context,
			StandbyChannelDefinition definition) : base(context)
		{
			Throw.ForNull(definition);
			stateChanged = new AutoResetEvent(false);
			state = StandbyStates.FullyOff;
			this.definition = FixUp(definition);
			calibration = null;
			this.StandbyStateChanged += new EventHandler(Fallback);
			this.CommandIssuing += new EventHandler(Fallback);
			this.CommandIssued += new EventHandler(Fallback);
			SetQuery(this.definition);
		}
		public void SetCalibration(Calibration calibration)
		{
			this.calibration = calibration;
		}

		public AutoResetEvent StateChanged
		{
			get { return stateChanged; }
		}
		public StandbyStates State
		{
			get { return state; }
		}
		public bool InOperation
		{
			get
			{
				if (this.state != StandbyStates.FullyOn)
				{
					return false;
				}
				return true;
			}
		}
		Spa.Functions.ServiceInterface.IStandbyChannelDefinition Spa.Functions.ServiceInterface.IStandbyChannelControl.Definition
		{
			get { return definition; }
		}
		public StandbyChannelDefinition Definition
		{
			get { return definition; }
		}
		/// <summary>
		/// SetQuery must follow FixUp so that assignments just created by Add also get this
		/// control's lookups; ConformToUnit then runs on every assignment.
		/// </summary>
		public void FixUpDefinition()
		{
			FixUp(definition);
			SetQuery(definition);
			ConformToUnit(definition);
		}

		public override void SetUp()
		{ }
		/// <summary>
		/// Returns at once if already FullyOn. The online, Verify and calibration checks all run
		/// before any port is touched. A SetupException during switching triggers a full
		/// standby-off before it is rethrown, so a partial switch ends as FullyOff.
		/// </summary>
		public void StandbyOn()
		{
			using (Context.Cuio.LockContext())
			{
				if (this.state == StandbyStates.FullyOn)
				{
					return;
				}

				Context.Cuio.AssertOnline();
				definition.Verify();
				AssertNotCalibrating();

				try
				{
					MakePortsStandbyOn();
				}
				catch (SetupException)
				{
					MakePortsStandbyOff();
					throw;
				}
			}
		}
		/// <summary>
		/// There is no early return: standby-off ports are rebuilt and the state ends FullyOff even
		/// when it already was.
		/// </summary>
		public void StandbyOff()
		{
			using (Context.Cuio.LockContext())
			{
				MakePortsStandbyOff();
			}
		}
		/// <summary>
		/// True only for exception code 0x28F; any other code gives false.
		/// </summary>
		public bool MandatoryStandbyOffRequired(GenericSetupException e)
		{
			if (e.Code == 0x28F)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// If no assignment qualifies, the port map is still rewritten but no command is sent, no
		/// event is raised and the state is left unchanged.
		/// </summary>
		private void MakePortsStandbyOn()
		{
			ChannelUnitPortCollection portUpdated = SetStandbyOnPorts();
			SelectorPortWrapperCollector collector
				= this.Context.Configuration.Accessory.SelectorPortMapProvider.Create();
			if (portUpdated.Count == 0)
			{
				return;
			}

			// CommandIssuing is raised before any queue opens; the matching CommandIssued is
			// raised in the outer finally, so listeners see it even when a phase throws.
			commandIssuing.Invoke(this, EventArgs.Empty);
			try
			{
				// Phase one queues Activate for every standby port, then flushes and checks for
				// errors before phase two starts.
				Context.Cuio.OpenQueue();

				try
				{
					// Issue StandbyOn commands
					for (int i = 0; i < portUpdated.Count; i++)
					{
						collector.Wrap(portUpdated[i]).Activate(Context.Cuio);
					}

					Context.Cuio.FlushQueue();
					ThrowOnError();
				}
				finally
				{
					Context.Cuio.CloseQueue();
				}

				// Phase two queues Idle for the same ports and waits for completion; the state
				// becomes FullyOn only if both phases return normally.
				Context.Cuio.OpenQueue();

				try
				{
					// Issue StandbyOn completion commands
					for (int i = 0; i < portUpdated.Count; i++)
					{
						collector.Wrap(portUpdated[i]).Idle(Context.Cuio);
					}

					Context.Cuio.FlushQueue();
					ThrowOnError();
					WaitForCompletion();
				}
				finally
				{
					Context.Cuio.CloseQueue();
				}
			}
			finally
			{
				commandIssued.Invoke(this, EventArgs.Empty);
			}

			state = StandbyStates.FullyOn;
			NotifyStateChanged();
		}
		/// <summary>
		/// Ports are damped and then idled from last to first, the reverse of the order in which
		/// StandbyOn activated them.
		/// </summary>
		private void MakePortsStandbyOff()
		{
			ChannelUnitPortCollection portsUpdated = SetStandbyOffPorts();
			SelectorPortWrapperCollector collector
				= this.Context.Configuration.Accessory.SelectorPortMapProvider.Create();

			Context.Cuio.OpenQueue();

			try
			{
				int i = portsUpdated.Count;

				while (i > 0)
				{
					collector.Wrap(portsUpdated[--i]).Damp(Context.Cuio);
				}
				Context.Cuio.FlushQueue();
			}
			finally
			{
				// Everything from here runs even when queuing or flushing the Damp commands
				// throws, so a failed damp still goes on to idle the ports, clear the error and
				// switch to FullyOff.
				Context.Cuio.CloseQueue();
				int i = portsUpdated.Count;
				while (i > 0)
				{
					collector.Wrap(portsUpdated[--i]).Idle(Context.Cuio);
				}
				WaitForCompletion();
				Context.Cuio.ClearError();

				state = StandbyStates.FullyOff;
				NotifyStateChanged();
			}
		}
		/// <summary>
		/// An assignment qualifies when it both CanStandby and Standby and its channel has a port.
		/// Its map entry is then replaced by a standby-on port, biased from the VBias intrinsic
		/// when the effective intrinsic equals it and from the IBias intrinsic otherwise. Every
		/// other unit with a port gets a non-standby-on port. Only the standby ports are returned,
		/// in definition order.
		/// </summary>
		private ChannelUnitPortCollection SetStandbyOnPorts()
		{
			ArrayList units = new ArrayList();
			ChannelUnitPortCollection ports = new ChannelUnitPortCollection();
			ChannelUnitPortMap current = Context.Configuration.Ports;
			ChannelUnitPortProviderSet set = new ChannelUnitPortProviderSet();

			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];
				Intrinsics.Channel channel = ((ChannelUnit)assignment.Smu).Channel;

				// Assignments skipped here are not added to units, so they are treated as
				// non-standby units below.
				if (current[channel] == null ||
					!(assignment.CanStandby && assignment.Standby))
				{
					continue;
				}

				// Make updated port if need.
				if (assignment.EffectiveIntrinsic.Equals(
					assignment.VBiasIntrinsic))
				{
					current[channel] =
						set.CreateStandbyOn(
						assignment.VBiasIntrinsic,
						current[channel]);
				}
				else
				{
					current[channel] =
						set.CreateStandbyOn(
						assignment.IBiasIntrinsic,
						current[channel]);
				}

				units.Add(assignment.Smu);
				ports.Add(current[channel]);
			}

			// Pump all the rest ones.
			ChannelUnit[] others
				= GetNonStandbyUnits((ChannelUnit[])units.ToArray(
				typeof(ChannelUnit)));

			for (int i = 0; i < others.Length; i++)
			{
				if (current[others[i].Channel] == null)
				{
					continue;
				}
				current[others[i].Channel]
					= set.CreateNonStandbyOn(others[i], current[others[i].Channel]);
			}
			return ports;
		}
		/// <summary>
		/// Uses the same selection as SetStandbyOnPorts, but builds standby-off ports from the SMU
		/// itself and non-standby-off ports for every other unit.
		/// </summary>
		private ChannelUnitPortCollection SetStandbyOffPorts()
		{
			ArrayList units = new ArrayList();
			ChannelUnitPortCollection ports = new ChannelUnitPortCollection();
			ChannelUnitPortMap current = Context.Configuration.Ports;
			ChannelUnitPortProviderSet set = new ChannelUnitPortProviderSet();

			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];
				Intrinsics.Channel channel
					= ((ChannelUnit)assignment.Smu).Channel;

				if (current[channel] == null ||
					!(assignment.CanStandby && assignment.Standby))
				{
					continue;
				}

				current[channel] = set.CreateStandbyOff(
					(ChannelUnit)assignment.Smu,
					current[channel]);

				units.Add(assignment.Smu);
				ports.Add(current[channel]);
			}

			// Pump all the rest ones.
			ChannelUnit[] others
				= GetNonStandbyUnits((ChannelUnit[])units.ToArray(typeof(ChannelUnit)));

			for (int i = 0; i < others.Length; i++)
			{
				if (current[others[i].Channel] == null)
				{
					continue;
				}
				current[others[i].Channel]
					= set.CreateNonStandbyOff(others[i], current[others[i].Channel]);
			}
			return ports;
		}
		/// <summary>
		/// Takes the set difference with Array.IndexOf, which matches by Equals and keeps
		/// configuration order: units A, B, C with standbys [B] give [A, C].
		/// </summary>
		private ChannelUnit[] GetNonStandbyUnits(ChannelUnit[] standbys)
		{
			ChannelUnit[] units = Context.Configuration.GetChannelUnits();
			ArrayList others = new ArrayList();

			for (int i = 0; i < units.Length; i++)
			{
				if (Array.IndexOf(standbys, units[i]) == -1)
				{
					others.Add(units[i]);
				}
			}
			return (ChannelUnit[])others.ToArray(typeof(ChannelUnit));
		}
		/// <summary>
		/// Each handler is invoked on its own and its exceptions are discarded, so one failing
		/// subscriber does not stop the later ones or the final Set.
		/// </summary>
		private void NotifyStateChanged()
		{
			foreach (Delegate d in standbyStateChanged.GetInvocationList())
			{
				EventHandler handler = (EventHandler)d;
				try
				{
					handler.Invoke(this, EventArgs.Empty);
				}
				catch
				{}
			}
			stateChanged.Set();
		}
		/// <summary>
		/// Suspend is called first, and Calibrating is read only when Suspend returns true; either
		/// a false Suspend or an active calibration throws CalibratingException.
		/// </summary>
		private void AssertNotCalibrating()
		{
			if (calibration == null)
			{
				return;
			}

			// If Calibration object is referenced, check whether the calibration
			// is running on this system.

			// If checking automation suspension fails or the system is in calibration.
			if (!calibration.Automation.Suspend() || calibration.Calibrating)
			{
				throw new CalibratingException();
			}
		}

		private StandbyChannelDefinition CreateDefinition()
		{
			StandbyChannelDefinition definition = new StandbyChannelDefinition();
			Primitives.ServiceInterface.SmuDescriptorSet smus = Context.Configuration.Map.GetSmuDescriptors();
			
			for (int i = 0; i < smus.Count; i++)
			{
				StandbyChannelAssignment assignment = definition.Add();
				assignment.Unit = smus[i];
			}
			return definition;
		}
		/// <summary>
		/// Removals are collected first and applied after the scan, so the list is not changed
		/// while it is being indexed. Example: saved units {A, B} against configuration {B, C}
		/// remove A, keep B and append C, giving [B, C]. The same instance is returned.
		/// </summary>
		private StandbyChannelDefinition FixUp(StandbyChannelDefinition definition)
		{
			Primitives.ServiceInterface.SmuDescriptor[] smus = Context.Configuration.Map.GetSmuDescriptors().ToArray();
			ArrayList remove = new ArrayList();

			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];

				if (Array.IndexOf(smus, assignment.Unit) == -1)
				{
					remove.Add(assignment);
				}
			}
			
			for (int i = 0; i < remove.Count; i++)
			{
				definition.Remove((StandbyChannelAssignment)remove[i]);
			}
			
			for (int i = 0; i < smus.Length; i++)
			{
				if (definition.FindAssignmentFor(smus[i]) == null)
				{
					StandbyChannelAssignment assignment = definition.Add();
					assignment.Unit = smus[i];
				}
			}
			return definition;
		}

		/// <summary>
		/// Any assignment added later needs another call, as FixUpDefinition makes.
		/// </summary>
		private void SetQuery(StandbyChannelDefinition definition)
		{
			for (int i = 0; i < definition.Count; i++)
			{
				SetQuery(definition[i]);
			}
		}
		private void ConformToUnit(StandbyChannelDefinition definition)
		{
			for (int i = 0; i < definition.Count; i++)
			{
				definition[i].ConformToUnit();
			}
		}

		private void SetQuery(StandbyChannelAssignment assignment)
		{
			assignment.SetUnitCandidatesQuery(new StandbyChannelAssignment.UnitCandidatesQuery(GetConcreteSmuDescriptors));
			assignment.SetChannelUnitQuery(new StandbyChannelAssignment.ChannelUnitQuery(GetSmu));
			assignment.SetStandbyAvailabilityQuery(new StandbyChannelAssignment.StandbyAvailabilityQuery(TestSmuCanStandby));
		}
		/// <summary>
		/// Returns the configuration's SMU descriptors, with the given unit appended when it is
		/// missing and its qualifier is not virtual; a null unit adds nothing.
		/// </summary>
		private Primitives.ServiceInterface.SmuDescriptorSet GetConcreteSmuDescriptors(
			Primitives.ServiceInterface.SmuDescriptor unit)
		{
			Primitives.ServiceInterface.SmuDescriptorSet descriptors = Context.Configuration.Map.GetSmuDescriptors();
			
			if (unit != null && descriptors.IndexOf(unit) < 0 &&
				!(unit.Qualifier is Primitives.ServiceInterface.IVirtualSmuQualifier))
			{
				descriptors.Add(unit);
			}
			return descriptors;
		}
		private Primitives.Smu GetSmu(Primitives.ServiceInterface.SmuDescriptor unit)
		{
			return MapInCtxt(unit);
		}
		/// <summary>
		/// False for a null SMU, a channel with no port, an AuxBasedAsuPort, a port whose selector
		/// is an AuxBasedSelectorPort, or a port the selector map marks as subordinate; true
		/// otherwise.
		/// </summary>
		private bool TestSmuCanStandby(Primitives.Smu smu)
		{
			if (smu == null)
			{
				return false;
			}

			// Check whether the associated port object can standby.
			ChannelUnitPort p = Context.Configuration.Ports[((ChannelUnit)smu).Channel];
			if (p == null)
			{
				return false;
			}

			if (p is AuxBasedAsuPort)
			{
				return false;
			}

			if (p.SelectorPort is AuxBasedSelectorPort)
			{
				return false;
			}

			// Exclude all subordinate ports.
			if (this.Context.Configuration.Accessory.SelectorPortMapProvider.Create().IsSubordinate(p))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// An empty handler whose only job is to keep the event fields non-null.
		/// </summary>
		private static void Fallback(object sender, EventArgs e)
		{}
	}
}
