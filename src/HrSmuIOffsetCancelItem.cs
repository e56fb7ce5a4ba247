namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.DataModels;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
	using Agilent.B1500.Nls.Logging;
	using Agilent.B1500.ObjectModels;
#line 1 "HrSmuIOffsetCancelItem.cs.template"

	/// <summary>
	/// Zero-cancel procedure for HRSMU.
	/// This class is auto-generated from the template. Do not edit.
	/// </summary>
	/// <version>$$VERSION$$</version>
	public class HrSmuIOffsetCancelItem : SmuZeroCancelItem, IHrSmuIOffsetCancelItem
	{
		/// <summary>
		/// Offset in the current ranging of 1.0 nA.
		/// </summary>
		private DataFmt1XBin8B offset1nA;

		/// <summary>
		/// Offset in the current ranging of 100 pA.
		/// </summary>
		private DataFmt1XBin8B offset100pA;

		/// <summary>
		/// Offset in the current ranging of 10 pA.
		/// </summary>
		private DataFmt1XBin8B offset10pA;

		/// <summary>
		/// Converts raw data to qualified data.
		/// </summary>
		private HrSmuImDataDecoder decoder;

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		public HrSmuIOffsetCancelItem(ISetupContext context, ISmuDescriptor target) : base(context, target)
		{
			offset1nA = DataFmt1XBin8B.Empty;
			offset100pA = DataFmt1XBin8B.Empty;
			offset10pA = DataFmt1XBin8B.Empty;
			decoder = new HrSmuImDataDecoder();
			decoder.SetAdcType(AdcType.HrAdc);
		}

		/// <summary>Gets the offset in 1nA range.</summary>
		/// <value>NaN with a validity if no data exists.</value>
		public IQualifiedDouble Offset1nARange
		{
			get
			{
				return Get1nARangeValue();
			}
		}

		/// <summary>Gets the offset in 100pA range.</summary>
		/// <value>NaN with a validity if no data exists.</value>
		public IQualifiedDouble Offset100pARange
		{
			get
			{
				return Get100pARangeValue();
			}
		}

		/// <summary>Gets the offset in 10pA range.</summary>
		/// <value>NaN with a validity if no data exists.</value>
		public IQualifiedDouble Offset10pARange
		{
			get
			{
				return Get10pARangeValue();
			}
		}

		/// <summary>
		/// Applies the zero-cancel offsets.
		/// </summary>
		/// <exception cref="ObjectAccessException">SMU cannot be accessed.</exception>
		protected override bool ApplyZeroCancel()
		{
			if (!TestIOffsetConsistency())
			{
				return false;
			}
			Smu target = SecureSmu(this.target);
			SmuIOffsetInfo info = new SmuIOffsetInfo();
			info.Plc = Context.Cuio.LineFrequency;
			info.IntegPlcCount = this.integPlcCount;
			info.Im1nARange = offset1nA;
			info.Im100pARange = (!info.Im1nARange.Equals(DataFmt1XBin8B.Empty) && Get100pARangeValue().Validity.Description.Length == 0 ? offset100pA : DataFmt1XBin8B.Empty);
			info.Im10pARange = (!info.Im100pARange.Equals(DataFmt1XBin8B.Empty) && Get10pARangeValue().Validity.Description.Length == 0 ? offset10pA : DataFmt1XBin8B.Empty);
			target.SetIOffsetInfo(info);
			return true;
		}

		/// <summary>
		/// Clears all of the offset data.
		/// </summary>
		protected override void ClearData()
		{
			offset1nA = DataFmt1XBin8B.Empty;
			offset100pA = DataFmt1XBin8B.Empty;
			offset10pA = DataFmt1XBin8B.Empty;
		}

		/// <summary>
		/// Updates the offset data with the specified one.
		/// </summary>
		/// <param name="zero">Offset type.</param>
		/// <param name="data">Offset data.</param>
		protected override void UpdateData(Zeros zero, DataFmt1XBin8B data)
		{
			switch (zero)
			{
				case Zeros.Im1nARangeOffset:
					offset1nA = data;
					break;
				case Zeros.Im100pARangeOffset:
					offset100pA = data;
					break;
				case Zeros.Im10pARangeOffset:
					offset10pA = data;
					break;
			}
		}

		/// <summary>
		/// Finds the applicable ranging for the specified zero-cancel type.
		/// </summary>
		/// <param name="zero">Type of zero-cancel data.</param>
		/// <returns>Related measurement ranging.</returns>
		protected override SmuImRanging FindRanging(Zeros zero)
		{
			switch (zero)
			{
				case Zeros.Im1nARangeOffset:
					return SmuImRanging.Im1nAFixed;
				case Zeros.Im100pARangeOffset:
					return SmuImRanging.Im100pAFixed;
				case Zeros.Im10pARangeOffset:
					return SmuImRanging.Im10pAFixed;
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the current offset in 1nA range.
		/// </summary>
		private IQualifiedDouble Get1nARangeValue()
		{
			if (offset1nA.Equals(DataFmt1XBin8B.Empty))
			{
				return nan;
			}
			return GetDataWithState(decoder.Decode(offset1nA), Zeros.Im1nARangeOffset);
		}

		/// <summary>
		/// Gets the current offset in 100pA range.
		/// </summary>
		private IQualifiedDouble Get100pARangeValue()
		{
			if (offset100pA.Equals(DataFmt1XBin8B.Empty))
			{
				return nan;
			}
			return GetDataWithState(decoder.Decode(offset100pA), Zeros.Im100pARangeOffset);
		}

		/// <summary>
		/// Gets the current offset in 10pA range.
		/// </summary>
		private IQualifiedDouble Get10pARangeValue()
		{
			if (offset10pA.Equals(DataFmt1XBin8B.Empty))
			{
				return nan;
			}
			return GetDataWithState(decoder.Decode(offset10pA), Zeros.Im10pARangeOffset);
		}

		/// <summary>
		/// Tests whether all registered zero-cancel offsets are single and it is safe to apply them.
		/// </summary>
		/// <returns>True if it is.</returns>
		private bool TestIOffsetConsistency()
		{
			if (this.offset1nA.Equals(DataFmt1XBin8B.Empty))
			{
				return false;
			}
			if (Get1nARangeValue().Validity.Description.Length > 0)
			{
				return false;
			}
			return true;
		}
#line default
	}
}
