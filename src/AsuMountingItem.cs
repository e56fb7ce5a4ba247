/*
 * Wraps one channel unit, looked up in the configuration's maskless map by resource descriptor,
 * and reports whether an ASU can be mounted on it, whether one is mounted, its serial numbers and
 * its switching option. Serial numbers are read over Cuio in extended command mode and cached
 * after a successful read, while offline or failed-setup errors make the getters return an empty
 * string. Switching comes from the cached choice or from the port type stored in the
 * configuration. Setting it builds a new port, stabilizes it on the bus and stores it in the
 * configuration's port table for the unit's channel.
 */
using Ag = Agilent.B1500.Instrumentation.Models.TalroBex;
using Spa = Agilent.B1500.Instrumentation.Models.Spa;
using Generic = Agilent.B1500.Instrumentation.Models.Generic;
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using Agilent.B1500.ObjectModels;
	using Agilent.B1500.DataModels;
	using Agilent.B1500.Library;
	using Agilent.B1500.Library.ServiceInterface;
	using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
	public class AsuMountingItem : Setup, IAsuMountingItem
	{
		private IResourceDescriptor resDscr;
		private IDescriptor targets;
		private ChannelUnit unit;
		/// <summary>
		/// The single-argument form uses the resource descriptor itself as the reported target.
		/// </summary>
		public AsuMountingItem(ISetupContext context, IResourceDescriptor resDscr)
		: this(context, resDscr, resDscr)
		{
		}
		public AsuMountingItem(ISetupContext context, IResourceDescriptor resDscr, IDescriptor targets)
		: base(context)
		{
			this.resDscr = Verify.NotNull(resDscr);
			this.targets = Verify.NotNull(targets);
			try
			{
				// An ArgumentException from the map lookup is turned into
				// InvalidResourceDescriptorException carrying the descriptor.
				unit = context.Configuration.MasklessMap[this.resDscr];
			}
			catch (ArgumentException)
			{
				throw new InvalidResourceDescriptorException(this.resDscr);
			}
			// Null marks the serial caches and the switching choice as not yet known; the getters
			// and setter fill them later.
			asuSerial = null;
			asuSerialOnSmu = null;
			asuSwitching = null;
		}
		private string asuSerial;
		private string asuSerialOnSmu;
		private IDescriptor asuSwitching;
		public bool AsuMountable
		{
			get
			{
				return TestAsuMountable();
			}
		}
		public bool AsuMounted
		{
			get
			{
				// The unit is assigned only in the constructor, so this answer never changes for a
				// given object.
				return (unit is AsHrSmu);
			}
		}
		public IDescriptor Target
		{
			get
			{
				return targets;
			}
		}
		public ISlot Slot
		{
			get
			{
				return unit.Slot;
			}
		}
		public string Model
		{
			get
			{
				return unit.Model;
			}
		}
		public string AsuSerial
		{
			get
			{
				try
				{
					// Only a completed read is cached; the empty string returned on error is not
					// stored, so the next access queries again. A non-AsHrSmu unit yields an empty
					// string from QueryAsuSerial, which is cached.
					return ((asuSerial != null) ? asuSerial : (asuSerial = QueryAsuSerial()));
				}
				catch (OfflineOperationException)
				{
					return string.Empty;
				}
				catch (FailedUnitSetupException)
				{
					return string.Empty;
				}
			}
		}
		public string AsuSerialOnSmu
		{
			get
			{
				try
				{
					return ((asuSerialOnSmu != null) ? asuSerialOnSmu : (asuSerialOnSmu = QueryAsuSerialOnSmu()));
				}
				catch (OfflineOperationException)
				{
					return string.Empty;
				}
				catch (FailedUnitSetupException)
				{
					return string.Empty;
				}
			}
		}
		public IDescriptor AsuSwitching
		{
			get
			{
				return GetAsuSwitching();
			}
			set
			{
				// Offline errors are swallowed, so assigning while disconnected leaves the port
				// and cached choice unchanged; an unknown value still throws ArgumentException,
				// and errors raised by ThrowOnError still propagate.
				try
				{
					SetAsuSwitching(value);
				}
				catch (OfflineOperationException)
				{
					// ignore here
				}
			}
		}
		public IDescriptorSet AsuSwitchings
		{
			get
			{
				try
				{
					// Offline, the set is empty and no choice is offered; online, an AsHrSmu
					// offers SMU and AUX and any other unit offers only None.
					Context.Cuio.AssertOnline();
					return ((unit is AsHrSmu) ? SwitchingOption.MountingSet : SwitchingOption.UnmountingSet);
				}
				catch (OfflineOperationException)
				{
					return new DescriptorSet();
				}
			}
		}
		public class SwitchingOption
		{
			public static readonly IDescriptor None;
			public static readonly IDescriptorSet UnmountingSet;
			public static readonly IDescriptor SmuFixed;
			public static readonly IDescriptor AuxBased;
			public static readonly IDescriptorSet MountingSet;
			/// <summary>
			/// The single fields and the sets hold the same Descriptor instances, so Contains and
			/// Equals checks elsewhere compare against exactly these objects.
			/// </summary>
			static SwitchingOption()
			{
				DescriptorSet unmountingSet = new DescriptorSet();
				unmountingSet.Add(None = new Descriptor(string.Empty));
				UnmountingSet = unmountingSet;
				DescriptorSet mountingSet = new DescriptorSet();
				mountingSet.Add(SmuFixed = new Descriptor("SMU"));
				mountingSet.Add(AuxBased = new Descriptor("AUX"));
				MountingSet = mountingSet;
			}
		}
		public override void SetUp()
		{
		}
		/// <summary>
		/// AsHrSmu and HrSmu qualify outright, MpSmu only when its Revision is exactly "1", and any
		/// other unit returns false.
		/// </summary>
		private bool TestAsuMountable()
		{
			if (unit is AsHrSmu)
			{
				return true;
			}
			if ((unit is HrSmu))
			{
				return true;
			}
			if ((unit is MpSmu) && ("1".Equals(unit.Revision)))
			{
				return true;
			}
			return false;
		}
		private string QueryAsuSerial()
		{
			AsHrSmu smu = unit as AsHrSmu;
			if (smu == null)
			{
				return string.Empty;
			}
			// Errors are cleared first so a ThrowOnError after a timeout reflects this exchange;
			// extended mode is left in finally, even when the read fails.
			Context.Cuio.ClearError();
			Context.Cuio.EnterExtendedCommandMode();
			try
			{
				// Stale buffered data is discarded so ReadAsString returns the reply to this
				// query.
				Context.Cuio.ClearBuffer();
				Context.Cuio.Write(new XxRdSerialQ(XxRdSerialQ.Targets.HrSmu, smu.Slot));
				return Context.Cuio.ReadAsString();
			}
			catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException e)
			{
				// On timeout, an instrument error raised by ThrowOnError takes precedence;
				// otherwise the timeout is rethrown.
				ThrowOnError();
				throw e;
			}
			finally
			{
				Context.Cuio.ExitExtendedCommandMode();
			}
		}
		private string QueryAsuSerialOnSmu()
		{
			// Unlike QueryAsuSerial, this runs for any mountable unit, not only an AsHrSmu, and
			// addresses the LocalAsu target at the unit's slot.
			if (!(TestAsuMountable()))
			{
				return string.Empty;
			}
			Context.Cuio.ClearError();
			Context.Cuio.EnterExtendedCommandMode();
			try
			{
				Context.Cuio.ClearBuffer();
				Context.Cuio.Write(new XxRdSerialQ(XxRdSerialQ.Targets.LocalAsu, unit.Slot));
				return Context.Cuio.ReadAsString();
			}
			catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException e)
			{
				ThrowOnError();
				throw e;
			}
			finally
			{
				Context.Cuio.ExitExtendedCommandMode();
			}
		}
		private IDescriptor GetAsuSwitching()
		{
			if (unit is AsHrSmu)
			{
				// Priority: a choice stored by SetAsuSwitching, if it is a mounting option; else
				// AUX when the port configured for this channel is an AuxBasedAsuPort; else SMU.
				// Example: no prior set plus an AuxBasedAsuPort gives AuxBased.
				return (SwitchingOption.MountingSet.Contains(asuSwitching) ? asuSwitching
					: (Context.Configuration.Ports[unit.Channel] is AuxBasedAsuPort) ? SwitchingOption.AuxBased
					: SwitchingOption.SmuFixed);
			}
			else
			{
				return SwitchingOption.None;
			}
		}
		private void SetAsuSwitching(IDescriptor value)
		{
			// Non-AsHrSmu units ignore every value, including ones the other branch would reject.
			AsHrSmu smu = unit as AsHrSmu;
			if (smu == null)
			{
				return;
			}
			if (SwitchingOption.SmuFixed.Equals(value))
			{
				// The port is stabilized and checked for errors before it replaces the configured
				// port and the cached choice, so a failure leaves both unchanged.
				SmuFixedAsuPort port = new SmuFixedAsuPort(smu);
				Context.Cuio.ClearError();
				port.Stabilize(Context.Cuio);
				ThrowOnError();
				Context.Configuration.Ports[smu.Channel] = port;
				asuSwitching = value;
			}
			else if (SwitchingOption.AuxBased.Equals(value))
			{
				AuxBasedAsuPort port = new AuxBasedAsuPort(smu);
				Context.Cuio.ClearError();
				port.Stabilize(Context.Cuio);
				ThrowOnError();
				Context.Configuration.Ports[smu.Channel] = port;
				asuSwitching = value;
			}
			else
			{
				// Any value other than the two mounting options, None included, is rejected.
				throw new ArgumentException();
			}
		}
	}
}
