/*
 * Keeps one shared control object and one stored preset in static fields and moves settings
 * between them. RestorePreset loads the preset, or a fresh one if no default module instance
 * exists, and applies it to the control. It then marks the control operable and runs its set-up
 * only when auto detection succeeds. Sync and Terminate copy the control's state back into the
 * preset and save it, and Reset drops the preset so the next use reloads it. No call order is
 * needed, because each path creates whatever it lacks.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using static Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.Setup;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{

  public static class UhvePresetManager
  {

    static UhvePrivatePreset preset = null;
    static UhveControl control = null;

    public static UhveControl Control
    {
      // Created on first access and then shared; PresetUhve fills the same field, so both paths
      // use one instance.
      get { return control ?? (control = CreateControl()); }
    }

    public static void Terminate()
    {
      if (preset is not null)
      {
        // The preset is refreshed from the control before saving so the saved copy holds the
        // latest settings; clearing it afterwards forces a reload on next use.
        UpdatePreset();
        preset.Save();
        preset = null;
      }
      control?.Terminate();
    }

    public static void Sync()
    {
      // The first Sync only loads the preset; later calls save the control's state back into it.
      if (preset is null)
        preset = RecallPreset();
      else
      {
        UpdatePreset();
        preset.Save();
      }
      control?.Sync();
    }

    public static void Reset()
    {
      // Only the cached preset is dropped; the control instance is kept and reset.
      preset = null;
      control?.Reset();
    }

    public static void RestorePreset()
    {
      // Offline operation exceptions are swallowed, so restoring while offline returns without
      // error.
      try
      {
        PresetUhve();
      }
      catch (Spa.Primitives.ServiceInterface.OfflineOperationException)
      {
      }
    }

    static void PresetUhve()
    {
      if (preset is null)
        preset = RecallPreset();
      if (control is null)
        control = CreateControl();
      control.Restore(preset.Preset);

      control.Operable = true;
      if (!control.TestAutoDetection())
        // if the AutoDetection fails,
        // the SetUp may take a long time.
        return;
      // Not-found and invalid-descriptor exceptions from SetUp are ignored, leaving the restored
      // settings in place.
      GlobalContext.Cuio.ClearError();
      try
      {
        control.SetUp();
      }
      catch (UhveNotFoundException)
      {
      }
      catch (InvalidResourceDescriptorException)
      {
      }
    }

    static void UpdatePreset()
    {
      // Nothing is copied until both exist, so a Terminate with no control still saves the preset
      // as loaded.
      if (preset is null || control is null)
        return;
      preset.Preset = control.Preserve();
    }

    static UhvePrivatePreset RecallPreset()
    {
      try
      {
        // Falls back to a new default-constructed preset when no default module instance is
        // registered.
        return (UhvePrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(UhvePrivatePreset));
      }
      catch (ModuleNotFoundException)
      {
        return new UhvePrivatePreset();
      }
    }

    static UhveControl CreateControl() { return new UhveControl(GlobalContext); }

  }

}
