using System;
using System.Collections.Generic;
using System.Xml;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;


namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// A base clase to develop a SMU function requiring SPGU and ADC for high speed sampling setups
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("IvtSamplingSetupFunctionBase",
                                               Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	[System.Runtime.InteropServices.Guid("1DB34261-23BE-444e-A7BA-B6A461DA25FB")]
	public abstract class IvtSamplingSetupFunctionBase : MeasurementFunction, IIvtSamplingSetupFunction
	{
		/// <summary>
		/// Defines the port
		/// </summary>
		protected MultiChannelPortSetup port;

		/// <summary>
		/// Defines the sampling
		/// </summary>
		protected SmuSamplingSetup sampling;

		/// <summary>
		/// Defines the bias
		/// </summary>
		protected MultiChannelBiasSetup bias;

		/// <summary>
		/// Defines the monitor
		/// </summary>
		protected IvtSamplingMonitorSetup monitor;

		/// <summary>
		/// Defines the adc
		/// </summary>
		protected AdcSetup adc;

		/// <summary>
		/// Defines the wait
		/// </summary>
		protected WaitTimeSetup wait;

		/// <summary>
		/// Defines the spgu
		/// </summary>
		protected MultiChannelSpguSetup spgu;

		/// <summary>
		/// Defines the spguTrigger
		/// </summary>
		protected SpguSamplingInternalTrigger spguTrigger;

		/// <summary>
		/// Defines the selectorRelay
		/// </summary>
		protected SelectorSemiconductorRelaySetup selectorRelay;

		/// <summary>
		/// creates new instance of this class
		/// </summary>
		/// <param name="context">current setup context</param>
		/// <param name="port">connection port setup</param>
		/// <param name="sampling">high speed sampling setup</param>
		/// <param name="bias">bias setup of this function</param>
		/// <param name="monitor">high speed sampling monitoring setup</param>
		/// <param name="adc">adc setup of this function</param>
		/// <param name="wait">wait time setup</param>
		/// <param name="spgu">SPGU setup</param>
		/// <param name="selectorRelay">channel selector relay setup</param>
		protected IvtSamplingSetupFunctionBase(ISetupContext context, MultiChannelPortSetup port,
											   SmuSamplingSetup sampling, MultiChannelBiasSetup bias,
											   IvtSamplingMonitorSetup monitor, AdcSetup adc, WaitTimeSetup wait,
											   MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay) : base(context)
		{
			// Checks every part before any Preset runs, so a null argument throws before any part
			// has been preset.
			Throw.ForNullArgs(port, sampling, bias, monitor, adc, wait, spgu, selectorRelay);

			(this.port = port).Preset(context);
			(this.sampling = sampling).Preset(context);
			(this.bias = bias).Preset(context);
			(this.monitor = monitor).Preset(context);
			(this.adc = adc).Preset(context);
			(this.wait = wait).Preset(context);
			(this.spgu = spgu).Preset(context);
			(this.selectorRelay = selectorRelay).Preset(context);

			// The associations tie the SPGU trigger to the SPGU setup, the monitor to the sampling
			// setup, and the sampling setup to the bias setup; InvokeMeasurement relies on these
			// links.
			spguTrigger = new SpguSamplingInternalTrigger(context);
			spguTrigger.Associate(this.spgu);
			this.monitor.Associate(this.sampling);
			this.sampling.Associate(this.bias);

			// Readers start as null so SecureDataReaders builds them on the first measurement
			// unless SelectData runs first.
			trigger = new InternalTrigger(context);
			samplingDataReader = null;
			biasDataReader = null;
			monitorDataReader = null;
			nanDataReader = null;
		}

		/// <summary>
		/// creates new instance of this class by copying another one
		/// </summary>
		/// <param name="x">model to be copied</param>
		protected IvtSamplingSetupFunctionBase(IvtSamplingSetupFunctionBase x) : base(x)
		{
			// Each part is cloned so the copy and its source never share setup objects.
			port = (MultiChannelPortSetup)x.port.Clone();
			sampling = (SmuSamplingSetup)x.sampling.Clone();
			bias = (MultiChannelBiasSetup)x.bias.Clone();
			monitor = (IvtSamplingMonitorSetup)x.monitor.Clone();
			adc = (AdcSetup)x.adc.Clone();
			wait = (WaitTimeSetup)x.wait.Clone();
			selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
			spgu = (MultiChannelSpguSetup)x.spgu.Clone();

			// The trigger and associations are rebuilt against the clones; reusing x's trigger
			// would drive x's SPGU setup instead of this one.
			spguTrigger = new SpguSamplingInternalTrigger(Context);
			spguTrigger.Associate(spgu);
			monitor.Associate(sampling);
			sampling.Associate(bias);

			trigger = new InternalTrigger(Context);
			// Readers are not copied; the copy builds its own on demand.
			samplingDataReader = null;
			biasDataReader = null;
			monitorDataReader = null;
			nanDataReader = null;
		}

		/// <summary>
		/// Defines the port
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		IMultiChannelPortSetup IIvtSamplingSetupFunction.Port
		{
			get { return port; }
		}

		#region IIvtSamplingSetupFunction メンバ

		/// <summary>
		/// Defines the Port
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		/// <summary>
		/// Defines the sampling
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		ISmuSamplingSetup IIvtSamplingSetupFunction.Sampling
		{
			get { return sampling; }
		}

		/// <summary>
		/// Defines the sampling
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public SmuSamplingSetup Sampling
		{
			get { return sampling; }
		}

		/// <summary>
		/// Defines the bias
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		IMultiChannelBiasSetup IIvtSamplingSetupFunction.Bias
		{
			get { return bias; }
		}

		/// <summary>
		/// Defines the bias
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		/// <summary>
		/// Defines the monitor
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		IIvtSamplingMonitorSetup IIvtSamplingSetupFunction.Monitor
		{
			get { return monitor; }
		}

		/// <summary>
		/// Defines the monitor
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public IvtSamplingMonitorSetup Monitor
		{
			get { return monitor; }
		}

		/// <summary>
		/// Defines the adc
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		IAdcSetup IIvtSamplingSetupFunction.Adc
		{
			get { return adc; }
		}

		/// <summary>
		/// Defines the adc
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public AdcSetup Adc
		{
			get { return adc; }
		}

		/// <summary>
		/// Defines the wait
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		IWaitTimeSetup IIvtSamplingSetupFunction.Wait
		{
			get { return wait; }
		}

		/// <summary>
		/// Defines the wait
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public WaitTimeSetup Wait
		{
			get { return wait; }
		}

		/// <summary>
		/// Defines the  relay
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		ISelectorSemiconductorRelaySetup IIvtSamplingSetupFunction.SelectorRelay
		{
			get { return selectorRelay; }
		}

		/// <summary>
		/// Defines the relay
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}

		/// <summary>
		/// Defines the spgu
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		IMultiChannelSpguSetup IIvtSamplingSetupFunction.Spgu
		{
			get { return spgu; }
		}

		/// <summary>
		/// Defines the spgu
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public MultiChannelSpguSetup Spgu
		{
			get { return spgu; }
		}


		/// <summary>
		/// presets this setup object
		/// </summary>
		/// <param name="context">current setup context</param>
		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			// Resets the base first, then every part and both triggers through the private Preset.
			Preset();
		}


		/// <summary>
		/// inspects all setups that this function depends on.
		/// </summary>
		public void InspectSetups()
		{
			// Only the bias setup is inspected here.
			bias.Inspect();
		}

		#endregion


		#region MeasurementFunction オーバーライド メンバ

		/// <summary>
		/// collects data descriptors that shall be supplied by this function on data acquisition.
		/// </summary>
		/// <returns>data descriptors</returns>
		public override DatumDescriptorSet CollectData()
		{
			DatumDescriptorSet dss = new DatumDescriptorSet();
			// Descriptors are added in the order sampling, bias, then monitor time stamps.
			sampling.CollectData(dss);
			bias.CollectData(dss);
			monitor.CollectTimeStampData(dss);

			return dss;
		}

		/// <summary>
		/// selects data that shall be acquired.
		/// </summary>
		/// <param name="selection">data to be acquired</param>
		public override void SelectData(DatumDescriptorSet selection)
		{
			Verify.NotNull(selection);

			// Replaces any readers built earlier, so the most recent selection decides the
			// columns.
			CreateDataReaders(selection);
		}


		/// <summary>
		/// gets measured data from the instrument.
		/// </summary>
		/// <returns>set of measured data</returns>
		public override DatumDescriptorSet GetData()
		{
			// Builds default readers when SelectData has not run, so GetData works without a prior
			// selection.
			SecureDataReaders();

			DatumDescriptorSet data = new DatumDescriptorSet();

			if (samplingDataReader != null)
			{
				Collect(data, samplingDataReader);
			}

			if (biasDataReader != null)
			{
				Collect(data, biasDataReader);
			}

			if (monitorDataReader != null)
			{
				Collect(data, monitorDataReader);
			}

			if (nanDataReader != null)
			{
				Collect(data, nanDataReader);
			}

			return data;
		}

		#endregion


		#region 派生クラスに公開しているメンバ

		/// <summary>
		/// performs data sampling with monitoring.
		/// </summary>
		/// <returns>true if error occurred, false if no error</returns>
		protected override bool InvokeMeasurement()
		{
			bool useHighSpeedSampling = false;

			try
			{
				SecureDataReaders();

				// Errors and buffered data are cleared before setup, so leftovers from an earlier
				// run are not read as this run's data.
				Context.Cuio.ClearError();
				Context.Cuio.ClearBuffer();

				port.SetUp();
				// With a retentive bias the port is retained, and the cleanup below leaves the
				// port and SPGU running.
				if (sampling.BiasRetentive)
				{
					port.Retain();
				}

				try
				{
					// Each part is set up and its error checked at once, so a failure stops before
					// later parts are configured.
					selectorRelay.SetUp();
					selectorRelay.ThrowOnError();

					sampling.SetUp();
					sampling.ThrowOnError();

					wait.SetUp();
					wait.ThrowOnError();

					adc.SetUp();
					adc.ThrowOnError();

					monitor.SetUp();
					monitor.ThrowOnError();

					spgu.SetUp();
					spgu.ThrowOnError();

					// Runs after the SPGU and sampling setups and before the bias setup, using
					// both.
					spguTrigger.FixUp(bias, sampling);

					// An abort here returns false before any bias is applied.
					if (Aborting)
					{
						return false;
					}

					// The two branches set the read timeout and the row cap for bulk reads; when
					// the interface waits for SRQ on sampling, bulk transfer is always used.
					if (Context.Cuio.WaitSrqOnSampling)
					{
						feedTimeout = 60000;
						maxFeedCount = 100001;
						useHighSpeedSampling = true;
					}
					else
					{
						feedTimeout = 1500;
						maxFeedCount = 8192;
						useHighSpeedSampling = sampling.TestHighSpeedSampling();
					}

					// The transfer mode object is disposed on every exit from this block.
					using (useHighSpeedSampling ? BulkyXferMode.Create(Context.Cuio) : NullXferMode.Create(Context.Cuio))
					{
						// The queue is opened before the bias setup, and the finally block closes
						// it even when feeding throws.
						Context.Cuio.OpenQueue();

						try
						{
							bias.SetUp();
							bias.ThrowOnError();

							if (Aborting)
							{
								return false;
							}

							// FeedInBulk and Feed return the result of this method.
							return useHighSpeedSampling ? FeedInBulk() : Feed();
						}
						finally
						{
							Context.Cuio.CloseQueue();
						}
					}
				}
				finally
				{
					// Runs on every exit of the setup block, including the early returns on abort.
					if (ErrorAsserted)
					{
						trigger.Abort();
					}

					if (Aborting)
					{
						spguTrigger.Stop();
					}

					// Without a retentive bias the SPGU is stopped and the port stabilized after
					// each run.
					if (!sampling.BiasRetentive)
					{
						spguTrigger.Stop();
						port.Stabilize();
					}
				}
			}
			finally
			{
				// Called on every exit path, including exceptions and early returns.
				SinkData(null);
			}
		}

		/// <summary>
		/// aborts this function.
		/// </summary>
		protected override void AbortMeasurement()
		{
			trigger.Abort();
		}
		#endregion


		#region 内部向けメンバ

		/// <summary>
		/// Defines the trigger
		/// </summary>
		private InternalTrigger trigger;

		/// <summary>
		/// Defines the samplingDataReader
		/// </summary>
		private IChannelDataReader samplingDataReader;

		/// <summary>
		/// Defines the biasDataReader
		/// </summary>
		private IChannelDataReader biasDataReader;

		/// <summary>
		/// Defines the monitorDataReader
		/// </summary>
		private IChannelDataReader monitorDataReader;

		/// <summary>
		/// Defines the nanDataReader
		/// </summary>
		private NanDataGeneratorSet nanDataReader;

		/// <summary>
		/// Defines the feedTimeout
		/// </summary>
		private int feedTimeout = 1500;

		/// <summary>
		/// Defines the maxFeedCount
		/// </summary>
		private int maxFeedCount = 8192;


		/// <summary>
		/// presets all setups that this object manages.
		/// </summary>
		private void Preset()
		{
			// Presets every part and then both triggers; the constructors must have created the
			// triggers before this runs.
			port.Preset(Context);
			sampling.Preset(Context);
			bias.Preset(Context);
			monitor.Preset(Context);
			adc.Preset(Context);
			wait.Preset(Context);
			spgu.Preset(Context);
			selectorRelay.Preset(Context);

			trigger.Preset(Context);
			spguTrigger.Preset(Context);
		}


		/// <summary>
		/// feeds all data acquired to the Sinker (controller).
		/// </summary>
		/// <returns>true on success, false on failure</returns>
		private bool Feed()
		{
			int samplingOffset = 0;
			// Each row holds the sampling columns first, then bias, monitor and NaN columns; these
			// are the start offsets of each block. With 2 sampling, 1 bias and 3 monitor columns,
			// the offsets are 0, 2, 3 and 6.
			int biasOffset = samplingOffset + samplingDataReader.DatumDscrs.Count;
			int monitorOffset = biasOffset + biasDataReader.DatumDscrs.Count;
			int nanDataOffset = monitorOffset + monitorDataReader.DatumDscrs.Count;

			IQualifiedDouble[] dataArray = new IQualifiedDouble
			[
				samplingDataReader.DatumDscrs.Count +
				biasDataReader.DatumDscrs.Count +
				monitorDataReader.DatumDscrs.Count +
				nanDataReader.DatumDscrs.Count
			];

			// The measurement is triggered before SetDown, so SetDown can be queued behind the
			// trigger.
			trigger.Trigger();

			if (!sampling.BiasRetentive)
			{
				spguTrigger.SetDown();
				port.SetDown();
			}

			// It is essential to flush modeled commands in advance.
			// Otherwise they are flushed on receipt of data from the instrument.
			// Then, timeout can occur.
			Context.Cuio.FlushQueue();

			while (true)
			{
				try
				{
					// The readers fill one row in a fixed order: monitor, sampling, bias, then
					// NaN. A negative result from any of them ends the loop.
					if (monitorDataReader.Read(feedTimeout, dataArray, monitorOffset) < 0)
					{
						break;
					}

					if (samplingDataReader.Read(feedTimeout, dataArray, samplingOffset) < 0)
					{
						break;
					}

					if (biasDataReader.Read(feedTimeout, dataArray, biasOffset) < 0)
					{
						break;
					}

					nanDataReader.Read(dataArray, nanDataOffset);

					// A negative result from the sink aborts the trigger and ends feeding at once.
					if (SinkData(dataArray) < 0)
					{
						trigger.Abort();
						return true;
					}
				}
				catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
				{
					// means that the instrument does not return data.
					// It can occur not only for server interruption
					// but also for valid measurement completion.

					if (monitorDataReader.DataEnded || samplingDataReader.DataEnded || biasDataReader.DataEnded)
					{
						// A timeout after any reader has reached the end of its data counts as
						// normal completion.
						break;
					}

					if (ErrorAsserted)
					{
						return true;
					}
				}

				// An abort or error found after a row or a timeout stops the trigger and returns
				// false.
				if (Aborting || ErrorAsserted)
				{
					// came here because of an abort request or error assertion.
					trigger.Abort();

					// on abortion, failure is decided to prevent the source from being Retentive.
					return false;
				}
			}

			// Runs only after the loop ends normally.
			WaitForMeasurementCompletion();

			// finite sweep is always successful.
			return true;
		}
		#endregion
		#region 内部向けメンバ の続き

		/// <summary>
		/// feeds all data acquired to the Sinker (controller) in bulk.
		/// </summary>
		/// <returns>true if successful</returns>
		private bool FeedInBulk()
		{
			int samplingOffset = 0;
			int biasOffset = samplingOffset + samplingDataReader.DatumDscrs.Count;
			int monitorOffset = biasOffset + biasDataReader.DatumDscrs.Count;
			int nanDataOffset = monitorOffset + monitorDataReader.DatumDscrs.Count;

			trigger.Trigger();

			if (!sampling.BiasRetentive)
			{
				spguTrigger.SetDown();
				port.SetDown();
			}

			// It is essential to flush modeled commands in advance.
			// Otherwise they are flushed on receipt of data from the instrument.
			// Then, timeout can occur.
			Context.Cuio.FlushQueue();

			// The row count is the smaller of SampleCount and maxFeedCount. With 20000 samples and
			// a cap of 8192, reads take 8192, 8192 and then 3616 rows.
			IQualifiedDouble[][] dataArray =
				new IQualifiedDouble[sampling.SampleCount < maxFeedCount ? sampling.SampleCount : maxFeedCount][];

			// Every row is allocated once and reused for every chunk.
			for (int i = 0; i < dataArray.Length; i++)
			{
				dataArray[i] =
					new IQualifiedDouble
					[
						samplingDataReader.DatumDscrs.Count +
						biasDataReader.DatumDscrs.Count +
						monitorDataReader.DatumDscrs.Count +
						nanDataReader.DatumDscrs.Count
					];
			}

			int remainingSamples = sampling.SampleCount;

			while (remainingSamples > 0)
			{
				try
				{
					// The last chunk is cut to the samples left, so the readers never read past
					// SampleCount. Array.Copy copies the row references, so the rows already
					// allocated are kept.
					if (remainingSamples < dataArray.Length)
					{

						IQualifiedDouble[][] lastChunk = new IQualifiedDouble[remainingSamples][];

						System.Array.Copy(dataArray, 0, lastChunk, 0, lastChunk.Length);

						dataArray = lastChunk;
					}

					if (monitorDataReader.Read(feedTimeout, dataArray, monitorOffset) < 0)
					{
						break;
					}

					if (samplingDataReader.Read(feedTimeout, dataArray, samplingOffset) < 0)
					{
						break;
					}

					if (biasDataReader.Read(feedTimeout, dataArray, biasOffset) < 0)
					{
						break;
					}

					nanDataReader.Read(dataArray, nanDataOffset);

					// The count goes down by the rows just read, before they are sunk.
					remainingSamples -= dataArray.Length;

					if (SinkBulkyData(dataArray, false) < 0)
					{
						trigger.Abort();
						return true;
					}
				}
				catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
				{
					// means that the instrument does not return data.
					// It can occur not only for server interruption
					// but also for valid measurement completion.

					if (monitorDataReader.DataEnded || samplingDataReader.DataEnded || biasDataReader.DataEnded)
					{
						break;
					}

					if (ErrorAsserted)
					{
						return true;
					}
				}

				if (Aborting || ErrorAsserted)
				{
					// came here because of an abort request or error assertion.
					trigger.Abort();

					// on abortion, failure is decided to prevent the source from being Retentive.
					return false;
				}
			}

			WaitForMeasurementCompletion();

			// finite sweep is always successful.
			return true;
		}


		/// <summary>
		/// waits for the measurement completion.
		/// </summary>
		private void WaitForMeasurementCompletion()
		{
			// Polls in 100 ms steps. An abort leaves the loop, and an error returns at once; both
			// end the wait without the instrument reporting completion.
			do
			{
				if (Aborting)
				{
					break;
				}

				if (ErrorAsserted)
				{
					return;
				}
			} while (!Context.Cuio.WaitForIssue(TimeSpan.FromMilliseconds(100)));
		}

		/// <summary>
		/// (re)generates data readers on demand.
		/// </summary>
		/// <exception cref="IvtSamplingMonitoringException">
		/// bias sequence is empty
		/// </exception>
		private void SecureDataReaders()
		{
			// A measurement needs at least one bias element; an empty sequence throws before any
			// reader is built.
			if (bias.Sequence.Count == 0)
			{
				throw new IvtSamplingMonitoringException();
			}

			if (samplingDataReader == null ||
				biasDataReader == null ||
				monitorDataReader == null ||
				nanDataReader == null)
			{
				DatumDescriptorSet dataSelection = new DatumDescriptorSet();
				// By default the selection is the data of the first bias element.
				bias.Sequence[0].CollectData(dataSelection);
				CreateDataReaders(dataSelection);
			}
		}

		/// <summary>
		/// creates data readers for the specified selection.
		/// </summary>
		/// <param name="selection">The selection.</param>
		private void CreateDataReaders(DatumDescriptorSet selection)
		{
			// The bias source range is confined before the bias reader is built from it.
			bias.ConfineSourceRange();

			// The order of instantiation matters.
			// QNan data shall be created lastly.

			monitorDataReader = monitor.SelectData(selection);

			// A clone is used so the caller's selection stays whole; the loop below still needs
			// every column in it.
			DatumDescriptorSet remainder = selection.Clone();
			remainder.Remove(monitorDataReader.DatumDscrs);

			// The monitor claims its columns first, so the sampling and bias readers never receive
			// a column the monitor took.
			samplingDataReader = sampling.SelectData(remainder);
			biasDataReader = bias.SelectData(remainder);

			DatumDescriptorSet nanSelection = new DatumDescriptorSet();
			// Any selected column that no reader claimed is filled with NaN, so every row keeps
			// the full width of the selection.
			for (int i = 0; i < selection.Count; i++)
			{
				DatumDescriptor current = selection[i];

				if (monitorDataReader.DatumDscrs.IndexOf(current) < 0)
				{
					if (samplingDataReader.DatumDscrs.IndexOf(current) < 0)
					{
						if (biasDataReader.DatumDscrs.IndexOf(current) < 0)
						{
							nanSelection.Add(current);
						}
					}
				}
			}

			// Built last, because it depends on what the other three readers claimed.
			nanDataReader = new NanDataGeneratorSet(nanSelection);
		}

		/// <summary>
		/// populates all data from the reader to the buffer
		/// </summary>
		/// <param name="buffer">buffer to be stored into</param>
		/// <param name="reader">reader to be copier</param>
		/// <exception cref="DuplicateDataNameException">
		/// found data, which <paramref name="reader"/> has, already exists in <paramref name="buffer"/>.
		/// </exception>
		private static void Collect(DatumDescriptorSet buffer, IChannelDataReader reader)
		{
			// An ArgumentException from Add is turned into a DuplicateDataNameException that
			// carries the column name. Columns added before the duplicate remain in the buffer.
			DatumDescriptorSet descriptors = reader.CloneDatumDscrs();

			for (int i = 0; i < descriptors.Count; i++)
			{
				try
				{
					buffer.Add(descriptors[i]);
				}
				catch (ArgumentException)
				{
					throw new DuplicateDataNameException(descriptors[i].Name);
				}
			}
		}

		/// <summary>
		/// populates all data from the reader to the buffer
		/// </summary>
		/// <param name="buffer">buffer to be stored into</param>
		/// <param name="reader">reader to be copier</param>
		/// <exception cref="DuplicateDataNameException">
		/// found data, which <paramref name="reader"/> has, already exists in <paramref name="buffer"/>.
		/// </exception>
		private static void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader)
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
					throw new DuplicateDataNameException(descriptors[i].Name);
				}
			}
		}

		/// <summary>
		/// An IvtSamplingSetupFunction.Binding is a MSetupFunctionBase.Binding that handles IvtSamplingSetupFunction specific.
		/// </summary>
		[System.Xml.Serialization.XmlRootAttribute("Binding",
											   Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions.IvtSamplingSetupFunctionBase")]
		public new class Binding : MeasurementFunction.Binding
		{
			/// <summary>
			/// creates new instance of this type.
			/// </summary>
			public Binding()
				: base()
			{
			}

			/// <summary>
			/// creates new instance of this type.
			/// </summary>
			/// <param name="target">target setup model to be bound</param>
			public Binding(IvtSamplingSetupFunctionBase target)
				: base(target)
			{
			}

			/// <summary>
			/// creates new instance of this type by copying another one.
			/// </summary>
			/// <remarks>internally called by Clone()</remarks>
			/// <param name="x">instance to be copied</param>
			protected Binding(IvtSamplingSetupFunctionBase.Binding x)
				: base(x)
			{
			}

			/// <summary>
			/// Bounds this instance.
			/// </summary>
			public new IvtSamplingSetupFunctionBase Bound
			{
				get
				{
					// Assumes the bound target is an IvtSamplingSetupFunctionBase; anything else
					// throws InvalidCastException.
					return (IvtSamplingSetupFunctionBase)(base.Bound);
				}
			}

			/// <summary>
			/// Clones this instance.
			/// </summary>
			/// <returns>member wise clone instance</returns>
			public override MeasurementFunction.Binding Clone()
			{
				return new IvtSamplingSetupFunctionBase.Binding(this);
			}
		}
	}

	#endregion
}
