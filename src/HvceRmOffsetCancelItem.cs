using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// HVMUが使用するゼロキャンセルメソッドのクラス
	/// </summary>
	public class HvSmuIOffsetCancelItem : SmuZeroCancelItem, IHvSmuIOffsetCancelItem
	{
		/// <summary>
		/// オブジェクトを初期化します。
		/// </summary>
		/// <param name="context">対象となるセットアップコンテキスト</param>
		/// <param name="target">対象となるSMU</param>
		public HvSmuIOffsetCancelItem(ISetupContext context, ISmuDescriptor target)
			: base(context, target)
		{
			// Empty marks "no offset measured yet"; Get1nARangeValue and TestIOffsetConsistency
			// both check against it.
			offset1nA = DataFmt1XBin8B.Empty;
			decoder = new HvSmuImDataDecoder();
		}

		/// <summary>
		/// 1 nA測定レンジでの電流オフセット値を取得します。
		/// </summary>
		public IQualifiedDouble Offset1nARange
		{
			get { return Get1nARangeValue(); }
		}

		/// <summary>
		/// 設定済みの IOFFSET値を適用します。
		/// </summary>
		/// <returns>成功したらTrue (失敗したらFalse)</returns>
		protected override bool ApplyZeroCancel()
		{
			// The offset is sent to the SMU only when 1 nA data exists and decodes without a
			// validity message.
			if (!TestIOffsetConsistency())
				return false;
			Smu smu = SecureSmu(target);
			SmuIOffsetInfo info = new SmuIOffsetInfo();
			// Line frequency and integration count go with the offset, so the SMU receives the
			// conditions the offset belongs to.
			info.Plc = Context.Cuio.LineFrequency;
			info.IntegPlcCount = integPlcCount;
			info.Im1nARange = offset1nA;
			smu.SetIOffsetInfo(info);
			return true;
		}

		/// <summary>
		/// 現在持っている IOFFSETデータを削除します。
		/// </summary>
		protected override void ClearData()
		{
			offset1nA = DataFmt1XBin8B.Empty;
		}

		/// <summary>
		/// 指定された測定レンジでの IOFFSETデータを更新します
		/// </summary>
		/// <param name="zero">更新するゼロキャンセルモード</param>
		/// <param name="data">取得したIOFFSETデータ</param>
		protected override void UpdateData(Zeros zero, DataFmt1XBin8B data)
		{
			// Only the 1 nA range offset is kept; data for any other zero-cancel mode is ignored.
			if (zero != Zeros.Im1nARangeOffset)
				return;
			offset1nA = data;
		}

		/// <summary>
		/// ゼロキャンセルモードに応じたゼロキャンセルのための測定レンジを
		/// 探して返します
		/// </summary>
		/// <param name="zero">ゼロキャンセルモード</param>
		/// <returns>該当する測定レンジ ( 見つからなかったらNull )</returns>
		protected override SmuImRanging FindRanging(Zeros zero)
		{
			// This item supports one mode only; null for any other mode means no ranging is
			// available for it.
			if (zero != Zeros.Im1nARangeOffset)
				return null;
			return SmuImRanging.Im1nAFixed;
		}

		/// <summary>
		/// 1 nA測定レンジでの IOFFSETデータを返します
		/// </summary>
		/// <returns>成功したらゼロキャンセルされた値、失敗したらノン・ナンバー</returns>
		private IQualifiedDouble Get1nARangeValue()
		{
			// With no data, nan is returned instead of decoding the empty value.
			if (!offset1nA.Equals(DataFmt1XBin8B.Empty))
				return GetDataWithState(decoder.Decode(offset1nA),
					Zeros.Im1nARangeOffset);
			else
				return nan;
		}

		/// <summary>
		/// すでに更新された全レンジのIOFFSETデータの状態を確認します
		/// </summary>
		/// <returns>成功したらTrue (失敗したらFalse)</returns>
		private bool TestIOffsetConsistency()
		{
			// A non-empty validity description means the decoded value has a status issue, so the
			// offset is not applied.
			if (offset1nA.Equals(DataFmt1XBin8B.Empty) ||
				(Get1nARangeValue().Validity.Description.Length != 0))
				return false;
			return true;
		}

		/// <summary>
		/// 1 nA測定レンジでの IOFFSETデータ
		/// </summary>
		private DataFmt1XBin8B offset1nA;

		/// <summary>
		/// SMU測定データのデコーダー
		/// </summary>
		private HvSmuImDataDecoder decoder;
	}

	/// <summary>
	/// HVMUがサポートするゼロキャンセルメソッドを
	/// 生成するプロバイダーです
	/// </summary>
	public class HvSmuIOffsetCancelItemProvider : SmuZeroCancelItemProvider
	{
		/// <summary>
		/// 指定されたSMUに対し、このプロバイダーを使用可能であるかを検査します
		/// </summary>
		/// <param name="context">対象となるセットアップコンテキスト</param>
		/// <param name="dscr">対象となるSMU記述子</param>
		/// <returns>使用可能であればTrue (不可能であればFalse)</returns>
		public override bool Test(ISetupContext context, ISmuDescriptor dscr)
		{
			try
			{
				// Only SMUs whose module in MasklessMap is an IHvSmu get this item; others are
				// left to other providers.
				return
					(context.Configuration.MasklessMap[dscr] is IHvSmu);
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}
		}

		/// <summary>
		/// オブジェクトを生成します。生成されたオブジェクトは、
		/// 引き渡されたセットアップコンテキストとSMUに関連付けられます。
		/// </summary>
		/// <param name="context">対象となるセットアップコンテキスト</param>
		/// <param name="dscr">対象となるSMU記述子</param>
		/// <returns>成功したら生成されたオブジェクト (失敗したらNull)</returns>
		public override SmuZeroCancelItem Create(ISetupContext context, ISmuDescriptor dscr)
		{
			// Unsupported SMUs return null rather than throwing, matching the documented return
			// value.
			if (!Test(context, dscr))
				return null;
			return new HvSmuIOffsetCancelItem(context, dscr);
		}
	}
}
