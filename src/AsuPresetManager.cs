/*
 * Process-wide static holder that lazily loads the saved AsuPreset and builds an AsuMounting over
 * the global setup context. PresetAsus applies saved switching modes to mounted ASUs matched by
 * serial. UpdateAsuPreset rewrites the preset from the current mounting state before Sync or
 * Terminate saves it. Reset drops the in-memory preset without saving, so the next access reloads
 * it.
 */
using Ag = Agilent.B1500.Instrumentation.Models.TalroBex;
using Spa = Agilent.B1500.Instrumentation.Models.Spa;
using Generic = Agilent.B1500.Instrumentation.Models.Generic;
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using Agilent.B1500.Library;
	using Agilent.B1500.Library.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

	public class AsuPresetManager
	{
		private static AsuPreset asuPreset;
		private static AsuMounting asuMounting;
		static AsuPresetManager()
		{
			asuPreset = null;
			asuMounting = null;
		}
		public static AsuPreset AsuPreset
		{
			get
			{
				return ((asuPreset != null) ? asuPreset : (asuPreset = RecallAsuPreset()));
			}
		}
		public static AsuMounting AsuMounting
		{
			get
			{
				return ((asuMounting != null) ? asuMounting : (asuMounting = CreateAsuMounting()));
			}
		}
		public static void Terminate()
		{
			// Only a loaded preset is written back; it is then dropped so a later access reloads
			// it.
			if (asuPreset != null)
			{
				UpdateAsuPreset();
				asuPreset.Save();
				asuPreset = null;
			}
		}
		public static void Sync()
		{
			// With nothing loaded, Sync loads instead of saving; otherwise it saves the current
			// mounting state.
			if (asuPreset == null)
			{
				asuPreset = RecallAsuPreset();
			}
			else
			{
				UpdateAsuPreset();
				asuPreset.Save();
			}
		}
		public static void Reset()
		{
			asuPreset = null;
		}
		public static void RestoreAsuPreset()
		{
			try
			{
				PresetAsus();
			}
			catch (OfflineOperationException)
			{
				// ignore here, and leave as is.
			}
		}
		private static AsuPreset RecallAsuPreset()
		{
			try
			{
				// When no stored module exists, an empty preset is used.
				return (AsuPreset)FunctionModule.CreateDefaultModuleInstance(typeof(AsuPreset));
			}
			catch (ModuleNotFoundException)
			{
				return new AsuPreset();
			}
		}
		private static AsuMounting CreateAsuMounting()
		{
			return new AsuMounting(Setup.GlobalContext);
		}
		private static void PresetAsus()
		{
			Setup.GlobalContext.Cuio.ClearError();
			if (asuPreset == null)
			{
				asuPreset = RecallAsuPreset();
			}
			if (asuMounting == null)
			{
				asuMounting = CreateAsuMounting();
			}
			for (int i = 0; i < asuMounting.Count; i++)
			{
				if (asuMounting[i].AsuMounted)
				{
					// Mounted ASUs without a saved entry keep their current switching.
					AsuPresetItem presetItem = asuPreset[asuMounting[i].AsuSerial];
					if (presetItem != null)
					{
						switch (presetItem.SwitchingMode)
						{
							case AsuPresetItem.SwitchingModes.SmuFixed:
								asuMounting[i].AsuSwitching = AsuMountingItem.SwitchingOption.SmuFixed;
								break;
							case AsuPresetItem.SwitchingModes.AuxBased:
								asuMounting[i].AsuSwitching = AsuMountingItem.SwitchingOption.AuxBased;
								break;
						}
					}
				}
			}
		}
		private static void UpdateAsuPreset()
		{
			// Without both objects there is nothing to compare, so the preset stays as it is.
			if (asuPreset == null || asuMounting == null)
			{
				return;
			}
			// A copy is iterated because entries are removed during the loop; entries that
			// FindByAsuSerial cannot match are dropped.
			AsuPresetItem[] items = asuPreset.ToArray();
			foreach (AsuPresetItem item in items)
			{
				if (asuMounting.FindByAsuSerial(item.AsuSerial) == null)
				{
					asuPreset.Remove(item);
				}
			}
			for (int i = 0; i < asuMounting.Count; i++)
			{
				if (asuMounting[i].AsuMounted)
				{
					AsuPresetItem item = asuPreset[asuMounting[i].AsuSerial];
					if (item == null)
					{
						// Any switching other than AuxBased, None included, is recorded as
						// SmuFixed.
						asuPreset.Add(new AsuPresetItem(asuMounting[i].AsuSerial,
							(AsuMountingItem.SwitchingOption.AuxBased.Equals(asuMounting[i].AsuSwitching)
							? AsuPresetItem.SwitchingModes.AuxBased
							: AsuPresetItem.SwitchingModes.SmuFixed)));
					}
					else
					{
						item.SwitchingMode =
							(AsuMountingItem.SwitchingOption.AuxBased.Equals(asuMounting[i].AsuSwitching)
								? AsuPresetItem.SwitchingModes.AuxBased
								: AsuPresetItem.SwitchingModes.SmuFixed);
					}
				}
			}
		}
	}
}
