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
#line 1 "HpSmuIOffsetCancelItem.cs.template"

	/// <summary>
	/// Zero-cancel procedure for HPSMU.
	/// This class is auto-generated from the template. Do not edit.
	/// </summary>
	/// <version>$$VERSION$$</version>
	public class HpSmuIOffsetCancelItem : SmuZeroCancelItem, IHpSmuIOffsetCancelItem
	{
		/// <summary>
		/// Offset in the current range of 1.0 nA or protective compliance.
		/// </summary>
		private DataFmt1XBin8B offset1nA;

		/// <summary>
		/// Converts raw data to qualified data.
		/// </summary>
		private HpSmuImDataDecoder decoder;

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		public HpSmuIOffsetCancelItem(ISetupContext context, ISmuDescriptor target) : base(context, target)
		{
			offset1nA = DataFmt1XBin8B.Empty;
			decoder = new HpSmuImDataDecoder();
			decoder.SetAdcType(AdcType.HrAdc);
		}

		/// <summary>Gets the offset in the current ranging of 1nA or protective compliance.</summary>
		/// <value><c>NaN</c> with a validity if no data exists.</value>
		public IQualifiedDouble Offset1nARange
		{
			get
			{
				return Get1nARangeValue();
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
			target.SetIOffsetInfo(info);
			return true;
		}

		/// <summary>
		/// Clears all of the offset data.
		/// </summary>
		protected override void ClearData()
		{
			offset1nA = DataFmt1XBin8B.Empty;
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
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the current offset in the 1 nA range or for protective compliance.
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
