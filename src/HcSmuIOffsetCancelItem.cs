namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
	using Agilent.B1500.Nls.Logging;
	using Agilent.B1500.ObjectModels;
#line 1 "HcSmuIOffsetCancelItem.cs.template"

	/// <summary>
	/// Zero-cancel procedure for HCSMU.
	/// This class is auto-generated from the template. Do not edit.
	/// </summary>
	/// <version>$$VERSION$$</version>
	public class HcSmuIOffsetCancelItem : SmuZeroCancelItem, IHcSmuIOffsetCancelItem
	{
		/// <summary>
		/// Converts raw data to qualified data.
		/// </summary>
		private HcSmuImDataDecoder decoder;

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		public HcSmuIOffsetCancelItem(ISetupContext context, ISmuDescriptor target) : base(context, target)
		{
			decoder = new HcSmuImDataDecoder();
		}

		/// <summary>
		/// Applies the zero-cancel offsets.
		/// </summary>
		protected override bool ApplyZeroCancel()
		{
			return false;
		}

		/// <summary>
		/// Clears all of the offset data.
		/// </summary>
		protected override void ClearData()
		{
		}

		/// <summary>
		/// Updates the offset data with the specified one.
		/// </summary>
		/// <param name="zero">Offset type.</param>
		/// <param name="data">Offset data.</param>
		protected override void UpdateData(Zeros zero, DataFmt1XBin8B data)
		{
		}

		/// <summary>
		/// Finds the applicable ranging for the specified zero-cancel type.
		/// </summary>
		/// <param name="zero">Type of zero-cancel data.</param>
		/// <returns>Related measurement ranging.</returns>
		protected override SmuImRanging FindRanging(Zeros zero)
		{
			return null;
		}
#line default
	}
}
