/*
 * Keeps one lazily created control and one persisted private preset in static fields. The first
 * Sync loads the stored preset, and later Syncs write the control's current configuration back and
 * save it. Terminate saves and discards the preset, while Reset discards it without saving.
 * RestoreSelectorPreset loads or creates both, applies the preset, enables the control and runs
 * setup only when auto-detection is called for.
 */
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// AgN1258A オートセレクタの構成を更新および格納するクラスです．
	/// </summary>
	public class AgN1258ASelectorSetPresetManager
	{
		private static AgN1258ASelectorSetPrivatePreset preset;
		private static AgN1258ASelectorSetControl control;
		
		static AgN1258ASelectorSetPresetManager()
		{
			preset = null;
			control = null;
		}


		/// <summary>
		/// AgN1258A オートセレクタを制御するインスタンスを取得します．
		/// </summary>
		public static AgN1258ASelectorSetControl Control
		{
			get
			{
				if (control != null)
					return control;
				// The control is created on first access and reused after that; PresetSelector
				// creates it the same way.
				return control = CreateControl();
			}
		}
		

		/// <summary>
		/// 現在の構成を保存し，制御を終了します．
		/// </summary>
		public static void Terminate()
		{
			if (preset != null)
			{
				// The control's current configuration is copied into the preset before saving, so
				// the saved data matches the hardware state.
				UpdatePreset();
				preset.Save();
				preset = null;
			}
			if (control != null)
				control.Terminate();
		}
		

		/// <summary>
		/// 手動による構成の変更に反映させます．
		/// </summary>
		public static void Sync()
		{
			if (preset == null)
				preset = RecallPreset();
			else
			{
				UpdatePreset();
				preset.Save();
			}
			if (control != null)
				control.Sync();
		}
		

		/// <summary>
		/// 初期構成の情報に戻します．
		/// </summary>
		public static void Reset()
		{
			// Dropping the preset without saving makes the next Sync or RestoreSelectorPreset
			// reload it from storage.
			preset = null;
			if (control != null)
				control.Reset();
		}


		/// <summary>
		/// オフライン中にも呼び出すことができます．コマンドが発行できる際にはコントローラの設定値を再度適用し，再認識を行います．
		/// </summary>
		public static void RestoreSelectorPreset()
		{
			// Offline operation exceptions are swallowed, so this can be called while no commands
			// can be issued.
			try { PresetSelector(); }
			catch (OfflineOperationException) { }
		}


		private static void PresetSelector()
		{
			if (preset == null)
				preset = RecallPreset();
			if (control == null)
				control = CreateControl();

			control.Restore(preset.Preset);
			// Operable must be set before SetUp below, which returns early unless the control is
			// operable.
			control.Operable = true;

			if (!control.TestAutoDetection())
				return;

			Setup.GlobalContext.Cuio.ClearError();
			try
			{
				// Selector-not-found and invalid-descriptor exceptions are ignored so startup
				// continues; any other exception propagates.
				control.SetUp();
			}
			catch (AgN1258ASelectorNotFoundException)
			{
				// 自動認識でのセットアップ中に例外が発生しても動作は続行する．
			}
			catch (InvalidResourceDescriptorException)
			{
				// 自動認識でのセットアップ中に例外が発生しても動作は続行する．
			}
		}


		private static void UpdatePreset()
		{
			// Nothing is copied unless both exist, so calling this before the first Sync has no
			// effect.
			if (preset == null || control == null)
				return;

			preset.Preset = control.Preserve();
		}


		private static AgN1258ASelectorSetPrivatePreset RecallPreset()
		{
			try { return (AgN1258ASelectorSetPrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(AgN1258ASelectorSetPrivatePreset)); }
			catch (ModuleNotFoundException) { return new AgN1258ASelectorSetPrivatePreset(); }
		}


		private static AgN1258ASelectorSetControl CreateControl()
		{
			return new AgN1258ASelectorSetControl(Setup.GlobalContext);
		}
	}
}
