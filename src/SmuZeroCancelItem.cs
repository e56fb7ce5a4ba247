/*
 * Measures the current offset of an SMU on each fixed low-current range and hands the readings to
 * the SMU as offset cancellation. CreateFullSet builds one item per SMU of the maskless map that
 * the provider set supports. SetUp measures the ranges in the order of Zeros, from 1nA down to
 * 1pA. For each range, InvokeMeasurement connects the SMU, sets the integration, the ADC and the
 * data format, and sends Ti with the fixed range. It then polls for an 8-byte reply, stores it
 * through UpdateData and reapplies the offsets. Abort, called from another thread, sets a volatile
 * flag that the polling loop checks between reads.
 */
using System;
using System.Collections;
using System.Threading;

using Agilent.B1500.DataModels;

using Config = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Dscrs = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Cmd = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using SpaSvcItfc = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using SvcItfc = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using CuioSvcItfc = Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public abstract class SmuZeroCancelItem : Config.Setup, SpaSvcItfc.ISmuZeroCancelItem
	{
	// Public definitions
		public enum Zeros
		{
			Im1nARangeOffset = 0,
			Im100pARangeOffset,
			Im10pARangeOffset,
			Im1pARangeOffset
		} // enum Zeros

		public static SmuZeroCancelItem[] CreateFullSet(Config.ISetupContext context)
		{
			Throw.ForNull(context);
			ArrayList list = new ArrayList();
			SmuZeroCancelItemProviderSet providerSet = new SmuZeroCancelItemProviderSet();

			Dscrs.ISmuDescriptorSet targetSet = context.Configuration.MasklessMap.SmuDescriptors;

			for (int i = 0; i < targetSet.Count; ++i)
			{
				// Descriptors for which the provider set returns null are left out, so the array
				// can be shorter than the SMU set, or empty.
				SmuZeroCancelItem zeroCancelItem = providerSet.Create(context, targetSet[i]);
				if (zeroCancelItem != null)
				{
					list.Add(zeroCancelItem);
				}
			} //for

			return (SmuZeroCancelItem[])list.ToArray(typeof(SmuZeroCancelItem));
		} //CreateFullSet

	// Protect methods and classes
		protected class PlcInteg
		{
			/// <summary>
			/// The integration times offered, in PLC. Default is a field initializer, so it is
			/// already 16 when the static constructor lists it between 10 and 25.
			/// </summary>
			public static readonly int[] Values;
			public static readonly IDescriptorSet Descriptors;
			public static readonly int Default = 16;

			static PlcInteg()
			{
				Values = new int[] {1, 2, 5, 10, Default, 25, 50, 100};

				DescriptorSet dscrs = new DescriptorSet();
				for (int i = 0; i < Values.Length; ++i)
				{
					dscrs.Add(CreateDescriptor(Values[i]));
				}//for

				Descriptors = dscrs;
			}//static PlcInteg

			/// <summary>
			/// Compares by building a descriptor for each value. A descriptor that matches none,
			/// such as "3 PLC", falls back to 16 rather than throwing.
			/// </summary>
			public static int FindValue(IDescriptor descriptor)
			{
				for (int i = 0; i < Values.Length; ++i)
				{
					if (CreateDescriptor(Values[i]).Equals(descriptor))
					{
						return Values[i];
					} //if
				} //for

				return Default;
			}//FindValue

			/// <summary>
			/// For example, 25 gives "25 PLC", the form FindValue matches against.
			/// </summary>
			public static IDescriptor CreateDescriptor(int nPlc)
			{
				return new Descriptor(nPlc.ToString() + " PLC");
			}//CreateDescriptor
		}//class PlcInteg

		/// <summary>
		/// Shared by all items and written before each Ti; the read that follows takes exactly 8
		/// bytes and wraps them as DataFmt1XBin8B.
		/// </summary>
		private static readonly Cmd.Fmt fmt;
		/// <summary>
		/// Shown for a range that has no reading yet: NaN with an invalid qualifier and the text
		/// "----".
		/// </summary>
		protected static readonly IQualifiedDouble nan = new QualifiedDoubleWithAlias(double.NaN, int.MaxValue, 0.0, new InvalidValidityQualifier(), "----");

		static SmuZeroCancelItem()
		{
			fmt = new Cmd.Fmt();
			fmt.Format = Cmd.Fmt.Formats.Format13;
			fmt.Mode = Cmd.Fmt.Modes.Off;
		}//static ctor

		protected abstract bool ApplyZeroCancel();
		protected abstract void ClearData();
		protected abstract Cmd.SmuImRanging FindRanging(Zeros zero);
		protected abstract void UpdateData(Zeros zero, Cmd.DataFmt1XBin8B data);

		protected SmuZeroCancelItem(Config.ISetupContext context, Dscrs.ISmuDescriptor target)
			: base(context)
		{
			Throw.ForNull(target);
			this.target = target;

			this.integPlcCount = PlcInteg.Default;
			this.subjected = false;
			measuring = false;
			aborting = false;
		}//ctor

		protected Dscrs.ISmuDescriptor target;
		protected int integPlcCount;

		/// <summary>
		/// NaN and in-limit values come back unchanged. Any other value keeps its validity flag but
		/// gets the description "Out of Limit", and ApplyZeroCancel treats any non-empty
		/// description as a reason not to hand the offset over.
		/// </summary>
		protected IQualifiedDouble GetDataWithState(IQualifiedDouble qd, Zeros zero)
		{
			if (double.IsNaN(qd.Value) || IsWithinLimits(qd.Value, zero)) //Measurement overflow or zero cancel is successfully attained
			{
				return qd;
			}//if

			//Out of calibration limit
			return new QualifiedDouble(
				qd.Value,
				qd.SignificantDigits,
				qd.Resolution,
				new ValidityQualifier(qd.Validity.Valid, "Out of Limit"));
		}//GetDataWithState

	// IZeroCancelItem implementation
		public IDescriptor Target
		{
			get
			{
				return target;
			}
		}//Target

		public bool Applied
		{
			get
			{
				return IsZeroCancelApplied();
			}
		}//Applied

		public bool Subjected
		{
			get
			{
				return subjected;
			}
			set
			{
				subjected = value;
			}
		}//Subjected

		public bool Failed
		{
			get
			{
				return IsFailed();
			}
		}//Failed

		public IDescriptor IntegTime
		{
			get
			{
				return PlcInteg.CreateDescriptor(integPlcCount);
			}
			// A null value throws ArgumentNullException; an unlisted descriptor sets 16 PLC.
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}//if

				integPlcCount = PlcInteg.FindValue(value);
			}
		}//IntegTime

		public IDescriptorSet IntegTimes
		{
			get
			{
				return PlcInteg.Descriptors;
			}
		}//IntegTimes

		public override void SetUp()
		{
			// Measure clears aborting when each range starts, so checking the flag right after
			// each range is the only thing that stops the remaining ranges.
			Zeros[] zeros = (Zeros[])Enum.GetValues(typeof(Zeros));

			for (int i = 0; i < zeros.Length; ++i)
			{
				Measure(zeros[i]);
				// An abort ends the whole set-up, not only the range it stopped.
				if (aborting)
				{
					break;
				}//if
			} //for
		} //SetUp

	// ISmuZeroCancelItem implementation
		public bool Measure(Zeros zero)
		{
			try
			{
				// Clearing aborting here keeps an Abort from an earlier measurement from ending
				// this one. measuring is reset in finally, even when an exception escapes.
				measuring = true;
				aborting = false;
				return InvokeMeasurement(zero);
			}
			finally
			{
				measuring = false;
			}
		}//Measure

		/// <summary>
		/// Has no effect outside a measurement. Inside one, the polling loop sends the instrument
		/// abort and Measure returns false.
		/// </summary>
		public void Abort()
		{
			if (!measuring)
			{
				return;
			}//if

			aborting = true;
		}//Abort

		public void Apply()
		{
			// When ApplyZeroCancel refuses, the SMU's earlier offsets are removed instead of being
			// left in place.
			if (!ApplyZeroCancel())
			{
				ClearZeroCancel();
			}//if
		} //Apply

		public void Omit()
		{
			ClearZeroCancel();
		} //Omit

		public void Clear()
		{
			ClearData();
			ClearZeroCancel();
		} //Clear

	// Private members
		private bool subjected;
		private volatile bool measuring;
		private volatile bool aborting;

		private void ClearZeroCancel()
		{
			Config.Smu smu = SecureSmu(target);
			smu.SetIOffsetInfo(null);
		}//ClearZeroCancel

		/// <summary>
		/// Failed when the target no longer maps in the context, either by a null result or by
		/// ArgumentOutOfRangeException.
		/// </summary>
		private bool IsFailed()
		{
			try
			{
				return MapInCtxt(target) == null;
			}
			catch (ArgumentOutOfRangeException)
			{
				return true;
			}
		}//IsFailed

		private bool IsWithinLimits(double d, Zeros zero)
		{
			if (double.IsNaN(d))
			{
				return false;
			}//if

			// Limits in amperes per range; 1nA uses 10e-12, that is 1e-11. For example, an offset
			// of 5e-12 on the 1nA range passes, while 2e-11 is out of limit.
			switch (zero)
			{
				case Zeros.Im1nARangeOffset :
					return Math.Abs(d) < 10e-12;
				case Zeros.Im100pARangeOffset :
					return Math.Abs(d) < 1e-12;
				case Zeros.Im10pARangeOffset :
					return Math.Abs(d) < 4e-13;
				case Zeros.Im1pARangeOffset :
					return Math.Abs(d) < 1e-13;
				default :
					return false;
			}//switch
		}//IsWithinLimits

		private bool IsZeroCancelApplied()
		{
			Config.Smu smu = SecureSmu(target);
			return smu.IOffsetCancelApplicable;
		}//IsZeroCancelApplied

		private bool InvokeMeasurement(Zeros zero)
		{
			// timeout goes to each read. After a read times out, the loop sleeps pollingSpan
			// milliseconds and tries again, with no limit on the number of tries.
			const int timeout = 50;
			const int pollingSpan = 1000;

			Cmd.SmuImRanging ranging = FindRanging(zero);
			// A range without a ranging, such as 1pA when it is omitted, returns false before
			// anything is sent.
			if (ranging == null)
			{
				return false;
			}//if

			Config.Smu smu = SecureSmu(target);
			Context.Cuio.ClearError();

			//1. Connection setup
			Cmd.Cnx cmd01 = new Cmd.Cnx();
			cmd01.Channels = new Cmd.ChannelCollection(new Cmd.Channel[] {smu.Channel});
			Context.Cuio.Write(cmd01);
			this.ThrowOnError();

			//2. Integration setup
			Cmd.In cmd02 = new Cmd.In();
			cmd02.Channels = new Cmd.ChannelCollection(new Cmd.Channel[] {smu.Channel});
			Context.Cuio.Write(cmd02);

			//2.1 Series resistance is inhibited (except AsHrSmu)
			if (!(smu is Config.AsHrSmu))
			{
				Cmd.Ssrx cmd0201 = new Cmd.Ssrx();
				cmd0201.Channel = smu.Channel;
				cmd0201.SeriesResistor = Cmd.Switch.Off;
				Context.Cuio.Write(cmd0201);
			} //if

			//2.2 Setting ADC and Integration time
			Cmd.AdcTypeSet adcTypes = smu.Traits.GetAdcTypes();

			// The HR ADC is taken when the SMU has both; an SMU with neither throws
			// NotSupportedException with its qualifier.
			if (adcTypes.Contains(Cmd.AdcType.HrAdc))
			{
				SetAdcAndIntegTime(smu, Cmd.AdcType.HrAdc, new Cmd.AitHrPlc());
			}
			else if (adcTypes.Contains(Cmd.AdcType.HsAdc))
			{
				SetAdcAndIntegTime(smu, Cmd.AdcType.HsAdc, new Cmd.AitHsPlc());
			}
			else
			{
				throw new NotSupportedException(smu.Traits.Qualifier.ToString()); //Unknown SmuType.
			}//if

			//3. Fmt setup
			Context.Cuio.ClearBuffer();
			Context.Cuio.Write(fmt);

			//4. Run
			Cmd.Ti cmd04 = new Cmd.Ti();
			cmd04.Channel = smu.Channel;
			cmd04.Ranging = ranging;
			Context.Cuio.Write(cmd04);

			try
			{
				while (true)
				{
					if (aborting)
					{
						AbortMeasurement();
						return false;
					} //if

					try
					{
						byte[] blob = Context.Cuio.ReadAsByteArray(8, timeout);
						UpdateData(zero, new Cmd.DataFmt1XBin8B(blob));
						// Reapplying after each range means the SMU carries the offsets of all
						// ranges measured so far, even if a later range aborts.
						if (!ApplyZeroCancel())
						{
							ClearZeroCancel();
						} //if
						return true;
					}
					catch (CuioSvcItfc.TimeoutException)
					{
						//Do nothing. Caution ClrtException should not be caught
					} //try

					Thread.Sleep(pollingSpan);
				} //while
			}
			finally
			{
				// Runs on every exit, including after a successful read or an abort, so an
				// instrument error can replace the return value with an exception.
				this.ThrowOnError();
			} //try
		} //InvokeMeasurement

		private void AbortMeasurement()
		{
			Context.Cuio.WriteAb();
		} //AbortMeasurement

		private void SetAdcAndIntegTime(Config.Smu smu, Cmd.AdcType adc, Cmd.Ait ait)
		{
			Cmd.Aad cmd0202 = new Cmd.Aad();
			cmd0202.Channel = smu.Channel;
			cmd0202.AdcType = adc;
			Context.Cuio.Write(cmd0202);

			//class HrAdc or HsAdc
			ait.Coeff = integPlcCount;
			Context.Cuio.Write(ait);
		} //SetAdcAndIntegTime
	} //class SmuZeroCancelItem

	public class AsHrSmuIOffsetCancelItem : SmuZeroCancelItem, SpaSvcItfc.ISmuZeroCancelItem, SvcItfc.IAsHrSmuIOffsetCancelItem
	{
		public AsHrSmuIOffsetCancelItem(Config.ISetupContext context, Dscrs.ISmuDescriptor target)
			: base(context, target)
		{
			omitting1pARange = false;
			offset1nA = Cmd.DataFmt1XBin8B.Empty;
			offset100pA = Cmd.DataFmt1XBin8B.Empty;
			offset10pA = Cmd.DataFmt1XBin8B.Empty;
			offset1pA = Cmd.DataFmt1XBin8B.Empty;

			// Decodes every stored reading as HR ADC data.
			decoder = new Config.AsHrSmuImDataDecoder();
			decoder.SetAdcType(Cmd.AdcType.HrAdc);
		}//ctor

		/// <summary>
		/// When true, FindRanging returns null for 1pA, so that range is skipped and never applied.
		/// </summary>
		public bool Omitting1pARange
		{
			get
			{
				return omitting1pARange;
			}
			set
			{
				omitting1pARange = value;
			}
		}//Omitting1pARange

		public IQualifiedDouble Offset1nARange
		{
			get
			{
				return Get1nARangeValue();
			}
		}//Offset1nARange

		public IQualifiedDouble Offset100pARange
		{
			get
			{
				return Get100pARangeValue();
			}
		}//Offset100pARange

		public IQualifiedDouble Offset10pARange
		{
			get
			{
				return Get10pARangeValue();
			}
		}//Offset10pARange

		public IQualifiedDouble Offset1pARange
		{
			get
			{
				return Get1pARangeValue();
			}
		}//Offset1pARange

		protected override bool ApplyZeroCancel()
		{
			if (!TestIOffsetConsistency())
			{
				return false;
			}//if

			Config.Smu smu = SecureSmu(target);

			Config.SmuIOffsetInfo cori = new Config.SmuIOffsetInfo();
			// Stores the line frequency along with the PLC count of the readings.
			cori.Plc = Context.Cuio.LineFrequency;
			cori.IntegPlcCount = integPlcCount;
			cori.Im1nARange = offset1nA;
			// Each range is passed on only when the next wider range was passed on and its own
			// reading has no limit description. For example, if 100pA is "Out of Limit", then
			// 100pA, 10pA and 1pA all go as Empty, even when 10pA is within its limit.
			cori.Im100pARange = !cori.Im1nARange.Equals(Cmd.DataFmt1XBin8B.Empty)
				&& Get100pARangeValue().Validity.Description.Length == 0 ?
				offset100pA : Cmd.DataFmt1XBin8B.Empty;
			cori.Im10pARange = !cori.Im100pARange.Equals(Cmd.DataFmt1XBin8B.Empty)
				&& Get10pARangeValue().Validity.Description.Length == 0 ?
				offset10pA : Cmd.DataFmt1XBin8B.Empty;
			cori.Im1pARange = !cori.Im10pARange.Equals(Cmd.DataFmt1XBin8B.Empty)
				&& Get1pARangeValue().Validity.Description.Length == 0 ?
				offset1pA : Cmd.DataFmt1XBin8B.Empty;

			smu.SetIOffsetInfo(cori);

			return true;
		}//ApplyZeroCancel

		protected override void ClearData()
		{
			offset1nA = Cmd.DataFmt1XBin8B.Empty;
			offset100pA = Cmd.DataFmt1XBin8B.Empty;
			offset10pA = Cmd.DataFmt1XBin8B.Empty;
			offset1pA = Cmd.DataFmt1XBin8B.Empty;
		}//ClearData

		protected override void UpdateData(Zeros zero, Cmd.DataFmt1XBin8B data)
		{
			switch (zero)
			{
				case Zeros.Im1nARangeOffset :
					offset1nA = data;
					break;
				case Zeros.Im100pARangeOffset :
					offset100pA = data;
					break;
				case Zeros.Im10pARangeOffset :
					offset10pA = data;
					break;
				case Zeros.Im1pARangeOffset :
					offset1pA = data;
					break;
				default :
					break;
			} //switch
		} //UpdateData

		protected override Cmd.SmuImRanging FindRanging(Zeros zero)
		{
			switch (zero)
			{
				case Zeros.Im1nARangeOffset :
					return Cmd.SmuImRanging.Im1nAFixed;
				case Zeros.Im100pARangeOffset :
					return Cmd.SmuImRanging.Im100pAFixed;
				case Zeros.Im10pARangeOffset :
					return Cmd.SmuImRanging.Im10pAFixed;
				case Zeros.Im1pARangeOffset :
					return omitting1pARange ? null : Cmd.SmuImRanging.Im1pAFixed;
				default :
					return null;
			}//switch
		}

		private bool omitting1pARange;
		private Cmd.DataFmt1XBin8B offset1nA;
		private Cmd.DataFmt1XBin8B offset100pA;
		private Cmd.DataFmt1XBin8B offset10pA;
		private Cmd.DataFmt1XBin8B offset1pA;
		private Config.AsHrSmuImDataDecoder decoder;

		private IQualifiedDouble Get1nARangeValue()
		{
			return offset1nA.Equals(Cmd.DataFmt1XBin8B.Empty) ?
				nan : GetDataWithState(decoder.Decode(offset1nA), Zeros.Im1nARangeOffset);
		}//Get1nARangeValue

		private IQualifiedDouble Get100pARangeValue()
		{
			return offset100pA.Equals(Cmd.DataFmt1XBin8B.Empty) ?
				nan : GetDataWithState(decoder.Decode(offset100pA), Zeros.Im100pARangeOffset);
		}//Get100pARangeValue

		private IQualifiedDouble Get10pARangeValue()
		{
			return offset10pA.Equals(Cmd.DataFmt1XBin8B.Empty) ?
				nan : GetDataWithState(decoder.Decode(offset10pA), Zeros.Im10pARangeOffset);
		}//Get10pARangeValue

		private IQualifiedDouble Get1pARangeValue()
		{
			return offset1pA.Equals(Cmd.DataFmt1XBin8B.Empty) ?
				nan : GetDataWithState(decoder.Decode(offset1pA), Zeros.Im1pARangeOffset);
		}//Get1pARangeValue

		/// <summary>
		/// Without a 1nA reading that is within its limit, nothing is applied, and Apply then
		/// clears the SMU.
		/// </summary>
		private bool TestIOffsetConsistency()
		{
			return !(offset1nA.Equals(Cmd.DataFmt1XBin8B.Empty)) && Get1nARangeValue().Validity.Description.Length == 0;
		} //TestIOffsetConsistency
	} //class AsHrSmuIOffsetCancelItem

	public abstract class SmuZeroCancelItemProvider
	{
		public abstract bool Test(Config.ISetupContext context, Dscrs.ISmuDescriptor dscr);
		public abstract SmuZeroCancelItem Create(Config.ISetupContext context, Dscrs.ISmuDescriptor dscr);
	}//class SmuZeroCancelItemProvider

	public class AsHrSmuIOffsetCancelItemProvider : SmuZeroCancelItemProvider
	{
		public override bool Test(Config.ISetupContext context, Dscrs.ISmuDescriptor dscr)
		{
			try
			{
				// A descriptor the map does not know throws ArgumentOutOfRangeException, which
				// counts as not supported.
				return (context.Configuration.MasklessMap[dscr] as Config.ServiceInterface.IAsHrSmu) != null;
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			} //try
		}//Test

		public override SmuZeroCancelItem Create(Config.ISetupContext context, Dscrs.ISmuDescriptor dscr)
		{
			// Returns null for SMUs that are not AsHrSmu; CreateFullSet drops these.
			if (!Test(context, dscr))
			{
				return null;
			}//if

			return new AsHrSmuIOffsetCancelItem(context, dscr);
		}//Create
	} //class AsHrSmuIOffsetCancelItemProvider
}//namespace
