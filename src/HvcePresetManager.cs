/*
 * Keeps one private preset and one HvceControl in two static fields shared by every caller. The
 * preset is loaded lazily through RecallPreset. Terminate, and Sync once the preset is loaded,
 * copy the control's state into the preset with Preserve and save it. RestorePreset loads the
 * preset and control if needed, restores the control and runs setup only when the auto-detection
 * test passes. Reset drops the cached preset so the next Sync or RestorePreset recalls it again.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// HVCE 制御のプリセットを管理する静的クラスです。
	/// </summary>
	public static class HvcePresetManager
	{
		/// <summary>
		/// 静的フィールドを初期化します。
		/// </summary>
		static HvcePresetManager()
		{
			preset = null;
			control = null;
		}

		/// <summary>
		/// HVCE 制御を参照します。未生成の場合は生成します。
		/// </summary>
		public static HvceControl Control
		{
			get
			{
				if (control != null)
				{
					return control;
				}
				// The same field is also filled by PresetHvce, so both paths share one control
				// instance.
				return control = CreateControl();
			}
		}

		/// <summary>
		/// 終了処理を行います。保持しているプライベートプリセットを
		/// 更新して保存し、HVCE 制御を終了します。
		/// </summary>
		public static void Terminate()
		{
			if (preset != null)
			{
				UpdatePreset();
				preset.Save();
				// Clearing the field makes a later Sync or RestorePreset recall the stored preset
				// instead of reusing this instance.
				preset = null;
			}
			if (control != null)
			{
				control.Terminate();
			}
		}

		/// <summary>
		/// プリセットを実行し、保持しているプライベートプリセットを更新します。
		/// </summary>
		/// <remarks>
		/// 保持している<see cref="HvcePrivatePreset"/>をストレージに書き戻します。
		/// </remarks>
		public static void Sync()
		{
			// The first Sync only loads the stored preset; later calls write the control's current
			// state into it and save.
			if (preset == null)
			{
				preset = RecallPreset();
			}
			else
			{
				UpdatePreset();
				preset.Save();
			}
			if (control != null)
			{
				control.Sync();
			}
		}

		/// <summary>
		/// リセットを実行し、HVCE のプリセットを初期状態に戻します。
		/// </summary>
		public static void Reset()
		{
			preset = null;
			if (control != null)
			{
				control.Reset();
			}
		}

		/// <summary>
		/// 制御状態をプライベートプリセットの状態で初期化します。
		/// </summary>
		public static void RestorePreset()
		{
			// An OfflineOperationException from any step of PresetHvce is swallowed, so callers
			// see no error when working offline.
			try
			{
				PresetHvce();
			}
			catch (OfflineOperationException)
			{ }
		}

		private static void PresetHvce()
		{
			if (preset == null)
			{
				preset = RecallPreset();
			}
			if (control == null)
			{
				control = CreateControl();
			}
			control.Restore(preset.Preset);
			control.Operable = true;
			// When the test fails, the control stays restored and operable but SetUp is not run.
			if (! control.TestAutoDetection())
			{
				return;
			}
			Setup.GlobalContext.Cuio.ClearError();
			try
			{
				control.SetUp();
			}
			catch (HvceNotFoundException)
			{}
			catch (DraveRioEepromCrcException)
			{}
			catch (InvalidResourceDescriptorException)
			{
				// 自動検出でチャネル番号が不定となるため、初期状態では起こりうるエラー
			}
		}

		private static void UpdatePreset()
		{
			if (preset == null || control == null)
			{
				return;
			}
			preset.Preset = control.Preserve();
		}

		/// <summary>
		/// If no stored module exists, a new default instance is returned, so callers always
		/// receive a non-null preset.
		/// </summary>
		private static HvcePrivatePreset RecallPreset()
		{
			try
			{
				return (HvcePrivatePreset)FunctionModule.CreateDefaultModuleInstance(
					typeof(HvcePrivatePreset));
			}
			catch (ModuleNotFoundException)
			{ }
			return new HvcePrivatePreset();
		}

		private static HvceControl CreateControl()
		{
			return new HvceControl(Setup.GlobalContext);
		}

		private static HvcePrivatePreset preset;
		private static HvceControl control;
	}
}
