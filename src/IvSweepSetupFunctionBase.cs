/*
 * Runs one IV sweep measurement over a fixed set of setup objects: port, sweep source, bias,
 * pulse, monitor, timing, ADC, wait time, SPGU and selector relay. The constructor stores and
 * presets each setup, and the copy constructor clones them. SelectData, or SecureDataReaders as a
 * fallback, splits the requested data descriptors among monitor, sweep and bias readers, and sends
 * any descriptor none of them claims to a NaN filler. InvokeMeasurement sets up the hardware in a
 * fixed order, opens the command queue and runs Feed or StepAndFeed. These read one row at a time
 * into a shared buffer and pass each row to SinkData. The four reader fields are shared state, and
 * CreateDataReaders always replaces all of them together.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	[System.Runtime.InteropServices.Guid("D8F14743-0943-45a4-809D-E3550CE8B64E")]
	[XmlRoot("IvSweepSetupFunctionBase", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public abstract class IvSweepSetupFunctionBase : MeasurementFunction, Spa.Functions.ServiceInterface.IIvSweepSetupFunction
	{

		// Types
		//
		private delegate bool FeedingMethod();
		/// <summary>
		/// Binding whose Bound property is typed as this class. Clone copies the binding through
		/// the protected copy constructor.
		/// </summary>
		[XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions.IvSweepSetupFunctionBase")]
		public class Binding : MeasurementFunction.Binding
		{

			// Constructor(s)
			//
			public Binding()
			{

			}
			public Binding(IvSweepSetupFunctionBase target)
				: base(target)
			{

			}
			protected Binding(Binding x)
				: base(x)
			{

			}

			// Properties
			//
			public new IvSweepSetupFunctionBase Bound
			{
				// The cast throws InvalidCastException if the base binding holds a function of
				// another type.
				get { return (IvSweepSetupFunctionBase)base.Bound; }
			}

			// Methods
			//
			public override MeasurementFunction.Binding Clone()
			{
				return new Binding(this);
			}

		}

		// Constant(s)
		//
		private const int feedTimeout = 1500;

		// Member(s)
		//
		protected MultiChannelPortSetup port;
		protected IvSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected SmuIvPulseSetup pulse;
		protected IvSweepMonitorSetup monitor;
		protected IvSweepTimingSetup timing;
		protected AdcSetup adc;
		protected WaitTimeSetup wait;
		protected MultiChannelSpguSetup spgu;
		protected SpguInternalTrigger spguTrigger;
		protected SelectorSemiconductorRelaySetup selectorRelay;
		/// <summary>
		/// Starts the instrument run and aborts it. It is separate from spguTrigger, which drives
		/// the SPGU.
		/// </summary>
		private InternalTrigger trigger;
		/// <summary>
		/// These readers stay null until SelectData or SecureDataReaders builds them. Feed and
		/// StepAndFeed dereference all four without checking.
		/// </summary>
		private IChannelDataReader sweepDataReader;
		private IChannelDataReader biasDataReader;
		private IChannelDataReader monitorDataReader;
		private NanDataGeneratorSet nanDataReader;

		// Constructor(s)
		//
		protected IvSweepSetupFunctionBase(ISetupContext context, MultiChannelPortSetup port, IvSweepSourceSetup sweep, MultiChannelBiasSetup bias, SmuIvPulseSetup pulse, IvSweepMonitorSetup monitor, IvSweepTimingSetup timing, AdcSetup adc, WaitTimeSetup wait, MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay)
			: base(context)
		{
			// Every setup is checked before any of them is stored or preset.
			Throw.ForNullArgs(port, sweep, bias, pulse, monitor, timing, adc, wait, spgu, selectorRelay);
			this.port = port;
			this.port.Preset(context);
			this.sweep = sweep;
			this.sweep.Preset(context);
			this.bias = bias;
			this.bias.Preset(context);
			this.pulse = pulse;
			this.pulse.Preset(context);
			this.monitor = monitor;
			this.monitor.Preset(context);
			this.timing = timing;
			this.timing.Preset(context);
			this.adc = adc;
			this.adc.Preset(context);
			this.wait = wait;
			this.wait.Preset(context);
			this.spgu = spgu;
			this.spgu.Preset(context);
			this.selectorRelay = selectorRelay;
			this.selectorRelay.Preset(context);
			// Each instance creates its own SPGU trigger, bound to this instance's spgu setup.
			this.spguTrigger = new SpguInternalTrigger(context);
			this.spguTrigger.Associate(this.spgu);
			this.trigger = new InternalTrigger(context);
			sweepDataReader = null;
			biasDataReader = null;
			monitorDataReader = null;
			nanDataReader = null;
		}
		/// <summary>
		/// Each setup is cloned, so the copy shares no setup object with x. The triggers are
		/// rebuilt against the cloned spgu. The readers are reset so the copy builds its own on
		/// first use.
		/// </summary>
		protected IvSweepSetupFunctionBase(IvSweepSetupFunctionBase x)
			: base(x)
		{
			this.port = (MultiChannelPortSetup)x.port.Clone();
			this.sweep = (IvSweepSourceSetup)x.sweep.Clone();
			this.bias = (MultiChannelBiasSetup)x.bias.Clone();
			this.pulse = (SmuIvPulseSetup)x.pulse.Clone();
			this.monitor = (IvSweepMonitorSetup)x.monitor.Clone();
			this.timing = (IvSweepTimingSetup)x.timing.Clone();
			this.adc = (AdcSetup)x.adc.Clone();
			this.wait = (WaitTimeSetup)x.wait.Clone();
			this.selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
			this.spgu = (MultiChannelSpguSetup)x.spgu.Clone();
			this.spguTrigger = new SpguInternalTrigger(Context);
			this.spguTrigger.Associate(this.spgu);
			this.trigger = new InternalTrigger(Context);
			sweepDataReader = null;
			biasDataReader = null;
			monitorDataReader = null;
			nanDataReader = null;
		}

		// Properties
		//
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IMultiChannelPortSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Port
		{
			// Each explicit interface property returns the same field as the matching public,
			// concretely typed property.
			get { return port; }
		}
		[XmlIgnore]
		public MultiChannelPortSetup Port
		{
			get { return port; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IIvSweepSourceSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Sweep
		{
			get { return sweep; }
		}
		[XmlIgnore]
		public IvSweepSourceSetup Sweep
		{
			get { return sweep; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IMultiChannelBiasSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Bias
		{
			get { return bias; }
		}
		[XmlIgnore]
		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.ISmuIvPulseSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Pulse
		{
			get { return pulse; }
		}
		[XmlIgnore]
		public SmuIvPulseSetup Pulse
		{
			get { return pulse; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IIvSweepMonitorSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Monitor
		{
			get { return monitor; }
		}
		[XmlIgnore]
		public IvSweepMonitorSetup Monitor
		{
			get { return monitor; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IIvSweepTimingSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Timing
		{
			get { return timing; }
		}
		[XmlIgnore]
		public IvSweepTimingSetup Timing
		{
			get { return timing; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IAdcSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Adc
		{
			get { return adc; }
		}
		[XmlIgnore]
		public AdcSetup Adc
		{
			get { return adc; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IWaitTimeSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Wait
		{
			get { return wait; }
		}
		[XmlIgnore]
		public WaitTimeSetup Wait
		{
			get { return wait; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.ISelectorSemiconductorRelaySetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.SelectorRelay
		{
			get { return selectorRelay; }
		}
		[XmlIgnore]
		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}
		[XmlIgnore]
		Spa.Primitives.ServiceInterface.IMultiChannelSpguSetup Spa.Functions.ServiceInterface.IIvSweepSetupFunction.Spgu
		{
			get { return spgu; }
		}
		[XmlIgnore]
		public MultiChannelSpguSetup Spgu
		{
			get { return spgu; }
		}

		// Methods
		//
		public override void Preset(ISetupContext context)
		{
			// The base preset runs first. The private Preset then re-presets every setup and both
			// triggers against Context.
			base.Preset(context);
			Preset();
		}
		/// <summary>
		/// Only the sweep and bias setups are inspected here.
		/// </summary>
		public void InspectSetups()
		{
			sweep.Inspect();
			bias.Inspect();
		}
		/// <summary>
		/// Gathers all available descriptors into a fresh set in the order sweep, bias, then
		/// monitor time stamps.
		/// </summary>
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet buffer = new DatumDescriptorSet();
			sweep.CollectData(buffer);
			bias.CollectData(buffer);
			monitor.CollectTimeStampData(buffer);
			return buffer;
		}
		public override void SelectData(DatumDescriptorSet selection)
		{
			Verify.NotNull(selection);
			CreateDataReaders(selection);
		}
		/// <summary>
		/// Lists the selected descriptors in the order sweep, bias, monitor, NaN, which matches the
		/// slice order of the row buffer in Feed. A repeated name raises
		/// DuplicateDataNameException.
		/// </summary>
		public override DatumDescriptorSet GetData()
		{
			SecureDataReaders();
			DatumDescriptorSet buffer = new DatumDescriptorSet();
			if (sweepDataReader != null)
				Collect(buffer, sweepDataReader);
			if (biasDataReader != null)
				Collect(buffer, biasDataReader);
			if (monitorDataReader != null)
				Collect(buffer, monitorDataReader);
			if (nanDataReader != null)
				Collect(buffer, nanDataReader);
			return buffer;
		}
		public override int Var2Count
		{
			// For example, an enabled secondary sweep with Count 5 gives 5. A disabled one gives 0
			// whatever its Count.
			get { return sweep.Secondary.Sweep.Enabled ? sweep.Secondary.Sweep.Count : 0; }
		}
		protected override bool InvokeMeasurement()
		{
			try
			{
				// With a secondary sweep enabled, StepAndFeed triggers once per secondary step.
				// Otherwise Feed triggers once.
				FeedingMethod feeder = sweep.Secondary.Sweep.Enabled ? new FeedingMethod(StepAndFeed) : new FeedingMethod(Feed);
				SecureDataReaders();
				// The monitor mode must be chosen here, because monitor.SetUp below runs with
				// whatever mode is set.
				SwitchMonitorMode();
				// ---------- Frameworksetup ----------
				Context.Cuio.ClearError(); // may throw
				Context.Cuio.ClearBuffer();
				// The port is set up outside the inner try, so if it fails here the teardown block
				// does not run.
				port.SetUp();
				if (sweep.Primary.BiasRetentive == true)
					port.Retain();
				try
				{
					// Each setup sends its settings and then raises any error it reported, before
					// the next setup starts.
					selectorRelay.SetUp();
					selectorRelay.ThrowOnError();
					sweep.SetUp();
					sweep.ThrowOnError();
					timing.SetUp();
					timing.ThrowOnError();
					wait.SetUp();
					wait.ThrowOnError();
					// Timing values are copied into the pulse setup before it is sent. The
					// duty-cycle checks run after pulse.SetUp but before its error check.
					timing.ApplyTo(pulse);
					pulse.SetUp();
					InspectPulseDutyCycle();
					pulse.ThrowOnError();
					adc.SetUp();
					adc.ThrowOnError();
					monitor.SetUp();
					monitor.ThrowOnError();
					spgu.SetUp();
					spgu.ThrowOnError();
					spguTrigger.Probe();
					// ------------------------------

					if (Aborting == true)
						return false;
					// The queue opens only after every framework setup has passed. The finally
					// block closes it on a return, an abort or an exception alike.
					Context.Cuio.OpenQueue();
					try
					{
						bias.SetUp();
						bias.ThrowOnError();
						if (Aborting == true)
							return false;
						return feeder(); // instrument execution
					}
					finally
					{
						Context.Cuio.CloseQueue();
					}
				}
				finally
				{
					// ---------- Tearframework ----------
					if (base.ErrorAsserted)
						trigger.Abort();
					if (Aborting == true)
						spguTrigger.Stop();
					// Unless bias is retained, the SPGU is stopped and the port stabilized after
					// every run. When aborting, spguTrigger.Stop can therefore run twice.
					if (sweep.Primary.BiasRetentive == false)
					{
						spguTrigger.Stop();
						port.Stabilize();
					}
					// -----------------------------------
				}
			}
			finally
			{
				// The outer finally runs on every exit, including a failure in the framework
				// setup, and sends SinkData a null row.
				SinkData(null);
			}
		}
		protected override void AbortMeasurement()
		{
			trigger.Abort();
		}
		protected override ErrorCode[] GetErrorMask()
		{
			return new ErrorCode[] { new ErrorCode(227) };
		}
		/// <summary>
		/// Presets the setups in the same order as the constructor, then the two triggers, which
		/// the constructor does not preset.
		/// </summary>
		private void Preset()
		{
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
		/// <summary>
		/// The buffer holds one row as contiguous slices: sweep, bias, monitor, NaN. For example,
		/// counts 2, 1, 1, 1 give offsets 0, 2, 3, 4 and a size of 5. The same array is reused and
		/// passed to SinkData for every row.
		/// </summary>
		private bool Feed() // bias only and bias and normal sweep
		{
			// ----------------------------------------------------------------
			int sweepOffset, biasOffset, monitorOffset, nanOffset; // copy to avoid property access.
			{
				sweepOffset = 0;
				biasOffset = sweepOffset + sweepDataReader.DatumDscrs.Count;
				monitorOffset = biasOffset + biasDataReader.DatumDscrs.Count;
				nanOffset = monitorOffset + monitorDataReader.DatumDscrs.Count;
			}
			int totalSize = sweepDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count;
			IQualifiedDouble[] buffer = new IQualifiedDouble[totalSize];
			// ----------------------------------------------------------------

			// ----------------------------------------------------------------
			spguTrigger.Trigger();
			trigger.Trigger();

			// When neither the bias nor the SPGU is retentive, the set-down commands are queued
			// behind the triggers, before the flush.
			if ((sweep.Primary.BiasRetentive == false) && !spguTrigger.Retentive)
			{
				spguTrigger.SetDown();
				port.SetDown();
			}

			// Sends the queued commands.
			Context.Cuio.FlushQueue();
			// ----------------------------------------------------------------

			// ----------------------------------------------------------------
			for (; ; )
			{
				try
				{
					// Each reader fills its own slice starting at its offset. A negative result
					// from any reader ends the data.
					if (monitorDataReader.Read(feedTimeout, buffer, monitorOffset) < 0)
						break;
					if (sweepDataReader.Read(feedTimeout, buffer, sweepOffset) < 0)
						break;
					if (biasDataReader.Read(feedTimeout, buffer, biasOffset) < 0)
						break;
					// Fills the NaN slice without waiting on the instrument.
					nanDataReader.Read(buffer, nanOffset);
					// ------------------------------------------------------------
					SinkData(buffer);
					// ------------------------------------------------------------
				}
				catch (Bus.ServiceInterface.TimeoutException)
				{
					// On a timeout, the loop ends if any reader has reached its data end. It
					// returns true if an error was asserted. Otherwise it retries the row.
					if (((monitorDataReader.DataEnded == true) || (sweepDataReader.DataEnded == true)) || (biasDataReader.DataEnded == true))
						break;
					if (ErrorAsserted == true)
						return true;
				}
				// Abort is checked after every row and after every timeout.
				if (Aborting == true)
				{
					trigger.Abort();
					return false;
				}
			}
			// The SPGU wait happens only when the SPGU took part in the run.
			if (spguTrigger.Operative == true)
				WaitForSpguCompletion();

			return true;
		}
		/// <summary>
		/// Uses the same buffer layout as Feed but triggers once per secondary step. The loop also
		/// stops early once an error is asserted. For example, with 3 steps: step 0 triggers the
		/// SPGU and the instrument, steps 1 and 2 trigger only the instrument, and the set-down is
		/// queued only on step 2.
		/// </summary>
		private bool StepAndFeed()
		{
			int sweepOffset, biasOffset, monitorOffset, nanOffset; // copy to avoid property access.
			{
				sweepOffset = 0;
				biasOffset = sweepOffset + sweepDataReader.DatumDscrs.Count;
				monitorOffset = biasOffset + biasDataReader.DatumDscrs.Count;
				nanOffset = monitorOffset + monitorDataReader.DatumDscrs.Count;
			}
			int totalSize = sweepDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count;
			IQualifiedDouble[] buffer = new IQualifiedDouble[totalSize];
			// ----------------------------------------------------------------
			SmuSecondarySweepSetup secondary = sweep.Secondary.Sweep;
			for (int i = 0, end = secondary.Count; (i < end) && !ErrorAsserted; i++)
			{
				// The end flags are cleared before each step, so the previous step's end does not
				// stop this step's read loop at once.
				monitorDataReader.ClearDataEnded();
				sweepDataReader.ClearDataEnded();
				biasDataReader.ClearDataEnded();

				secondary.Step(i);

				// ----------------------------------------------------------------
				if (i == 0)
					spguTrigger.Trigger();
				// trigger
				trigger.Trigger();

				if ((i == end - 1) && (sweep.Primary.BiasRetentive == false) && (spguTrigger.Retentive == false))
				{
					spguTrigger.SetDown();
					port.SetDown();
				}

				Context.Cuio.FlushQueue();
				// ----------------------------------------------------------------

				// ----------------------------------------------------------------
				for (; ; )
				{
					try
					{
						if (monitorDataReader.Read(feedTimeout, buffer, monitorOffset) < 0)
							break;
						if (sweepDataReader.Read(feedTimeout, buffer, sweepOffset) < 0)
							break;
						if (biasDataReader.Read(feedTimeout, buffer, biasOffset) < 0)
							break;
						nanDataReader.Read(buffer, nanOffset);
						// ------------------------------------------------------------
						SinkData(buffer);
						// ------------------------------------------------------------
					}
					catch (Bus.ServiceInterface.TimeoutException)
					{
						// Same timeout rule as Feed, applied within the current step.
						if (((monitorDataReader.DataEnded == true) || (sweepDataReader.DataEnded == true)) || (biasDataReader.DataEnded == true))
							break;
						if (ErrorAsserted == true)
							return true;
					}
					if (Aborting == true)
					{
						trigger.Abort();
						return false;
					}
				}
			}
			if (spguTrigger.Operative == true)
				WaitForSpguCompletion();

			return true;
		}
		/// <summary>
		/// Polls WaitForIssue in 100 ms windows until it returns true. Aborting leaves that loop
		/// but still runs the retentive wait. An asserted error returns at once. The retentive loop
		/// spins on Retaining with no delay.
		/// </summary>
		private void WaitForSpguCompletion()
		{
			do
			{
				if (Aborting == true)
					break;
				if (ErrorAsserted == true)
					return;
			}
			while (Context.Cuio.WaitForIssue(TimeSpan.FromMilliseconds(100)) == false);
			// ----------------------------------------
			if (spguTrigger.Retentive)
			{
				do
				{
					if (Aborting == true)
						break;
					if (ErrorAsserted == true)
						return;
				} while (spguTrigger.Retaining);
			}
			// ----------------------------------------
		}
		/// <summary>
		/// If any reader is missing, all four are rebuilt using the primary sweep's own descriptors
		/// as the default selection.
		/// </summary>
		private void SecureDataReaders()
		{
			if ((sweepDataReader == null) || (biasDataReader == null) || (monitorDataReader == null) || (nanDataReader == null))
			{
				DatumDescriptorSet selection = new DatumDescriptorSet();
				sweep.Primary.Sweep.CollectData(selection);
				CreateDataReaders(selection);
			}
		}
		/// <summary>
		/// Source ranges are confined before any reader is built. The monitor claims its
		/// descriptors first. Sweep and bias then choose from the remainder. For example, with
		/// selection {A, B, C}, where the monitor takes C, the sweep takes A and the bias takes
		/// nothing, the NaN filler gets B.
		/// </summary>
		private void CreateDataReaders(DatumDescriptorSet selection)
		{
			sweep.ConfineSourceRange();
			bias.ConfineSourceRange();

			monitorDataReader = monitor.SelectData(selection);
			DatumDescriptorSet remainder = selection.Clone();
			remainder.Remove(monitorDataReader.DatumDscrs);
			sweepDataReader = sweep.SelectData(remainder);
			biasDataReader = bias.SelectData(remainder);

			DatumDescriptorSet nanFiller = new DatumDescriptorSet();
			// Checks the full selection, not the remainder, so any descriptor no reader claimed is
			// filled with NaN.
			for (int i = 0; i < selection.Count; i++)
			{
				DatumDescriptor dscr = selection[i];
				if ((monitorDataReader.DatumDscrs.IndexOf(dscr) < 0) && (biasDataReader.DatumDscrs.IndexOf(dscr) < 0) && (sweepDataReader.DatumDscrs.IndexOf(dscr) < 0))
					nanFiller.Add(dscr);
			}
			nanDataReader = new NanDataGeneratorSet(nanFiller);
		}
		/// <summary>
		/// An ArgumentException from Add is reported as a duplicate name, carrying the name of the
		/// descriptor that failed.
		/// </summary>
		private void Collect(DatumDescriptorSet buffer, IChannelDataReader reader)
		{
			DatumDescriptorSet descriptors = reader.CloneDatumDscrs();
			for (int i = 0; i < descriptors.Count; i++)
			{
				try
				{
					buffer.Add(descriptors[i]);
				}
				catch (ArgumentException)
				{
					throw new Spa.Primitives.ServiceInterface.DuplicateDataNameException(descriptors[i].Name);
				}
			}
		}
		/// <summary>
		/// Same as the overload above, but for the NaN filler's descriptors.
		/// </summary>
		private void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader)
		{
			DatumDescriptorSet descriptors = reader.CloneDatumDscrs();
			for (int i = 0; i < descriptors.Count; i++)
			{
				try
				{
					buffer.Add(descriptors[i]);
				}
				catch (ArgumentException)
				{
					throw new Spa.Primitives.ServiceInterface.DuplicateDataNameException(descriptors[i].Name);
				}
			}
		}
		/// <summary>
		/// The first rule that matches wins. A pulsed primary sweep, or an enabled and pulsed
		/// synchronous sweep, gives Pulsed. An enabled and pulsed secondary sweep, or any pulsed
		/// SmuIvBiasSetup in the bias sequence, gives MultiStep. Anything else gives Simple. Bias
		/// entries of other types are skipped.
		/// </summary>
		private IvSweepMonitorSetup.Modes SwitchMonitorMode()
		{
			if (sweep.Primary.Sweep.PrimaryPulsed == true)
				return monitor.Mode = IvSweepMonitorSetup.Modes.Pulsed;
			if ((sweep.Primary.Sweep.Synchronous.Enabled == true) && (sweep.Primary.Sweep.SynchronousPulsed == true))
				return monitor.Mode = IvSweepMonitorSetup.Modes.Pulsed;
			if ((sweep.Secondary.Sweep.Enabled == true) && (sweep.Secondary.Sweep.Pulsed == true))
				return monitor.Mode = IvSweepMonitorSetup.Modes.MultiStep;
			SmuIvBiasSetup iv;
			BiasSetupSequence sequence = bias.Sequence;
			for (int i = 0; i < sequence.Count; i++)
			{
				iv = sequence[i] as SmuIvBiasSetup;
				if (iv != null && iv.Bias.Pulsed == true)
					return monitor.Mode = IvSweepMonitorSetup.Modes.MultiStep;
			}
			return monitor.Mode = IvSweepMonitorSetup.Modes.Simple;
		}
		private void InspectPulseDutyCycle()
		{
			// Both inspections run only when pulsing is enabled.
			if (pulse.Pulse.Enabled == true)
			{
				SmuPulseDutyCycleInspector.Inspect(Context, pulse, sweep, bias);
				SmuPulseApertureTimingInspector.Inspect(Context, adc.HsAdc, pulse);
			}
		}

	}
}
