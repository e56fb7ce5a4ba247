/*
 * Function module that wraps a single HvcePreset for storage in private profile data. Its fixed
 * Guid, module attribute and XML root let HvcePresetManager recall it as a default module instance
 * and save it back.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// プライベートプリセットを格納するクラスです。<p/>
	/// 初期化子 <see cref="HvcePresetManager"/>、終了メソッド<see cref="HvcePresetManager.Terminate"/>、
	/// 同期メソッド<see cref="HvcePresetManager.Sync"/> により、このクラスをリソースストレージ
	/// （不揮発性メモリリソース）にシリアライズ記録および記録されたインスタンスの状態に設定することを
	/// 自動化しています。
	/// </summary>
	[Guid("B021D440-E7F3-445c-BAB5-79A04894C5D7")]
	[FunctionModule(typeof(CodeModule), typeof(DataModule),
		typeof(PrivateProfile), ModificationControl = false)]
	[XmlRoot("HvcePrivatePreset", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public class HvcePrivatePreset : FunctionModule
	{
		private HvcePreset preset;

		/// <summary>
		/// プライベートプリセットの値を初期化した
		/// インスタンスを生成します。
		/// </summary>
		public HvcePrivatePreset()
		{
			preset = new HvcePreset();
		}

		/// <summary>
		/// プリセットの設定を取得したり、設定したりします。
		/// </summary>
		public HvcePreset Preset
		{
			get { return preset;  }
			// A null assignment becomes a new default HvcePreset, so code reading Preset, such as
			// the manager's Restore call, never needs a null check.
			set { preset = (value == null)? new HvcePreset(): value; }
		}
	}
}
