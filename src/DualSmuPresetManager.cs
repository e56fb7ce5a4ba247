/*
 * Keeps one process-wide dual SMU preset and control, each created on first need. The preset is
 * recalled from a stored module, or made empty if none exists, and the control is built from its
 * preset list. Sync and Terminate copy the control's current pairing back into the preset and save
 * it, while Reset drops the preset so the next Sync recalls it. Restore applies the configuration
 * and swallows offline and setup failures.
 */
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public static class DualSmuPresetManager
    {
        /// <summary>
        /// Null until first Sync or control creation; Terminate and Reset clear it while the
        /// control instance is kept.
        /// </summary>
        private static DualSmuPrivatePreset preset = null;
        private static DualSmuConfigurationControl control = null;

        public static DualSmuConfigurationControl Control
        {
            get { return SecureControl(); }
        }

        public static void Terminate()
        {
            try
            {
                SavePreset();
                if (control != null) control.Terminate();
            }
            finally
            {
                // Cleared in finally even if saving or terminating throws, so the next Sync
                // recalls a fresh preset.
                preset = null;
            }
        }

        public static void Sync()
        {
            // The first Sync loads the preset; later ones save the control's current state. Either
            // way an existing control is then resynced from the preset list.
            if (preset == null) preset = RecallPreset();
            else SavePreset();
            if (control != null) control.Sync(preset.ListDualHcSmus());
        }

        public static void Reset()
        {
            preset = null;
            if (control != null) control.Reset();
        }

        public static void Restore()
        {
            // First, release N1258A selector inputs if using  them
            try
            {
                // An offline failure here is ignored so the setup step below still runs; other
                // exceptions propagate.
                SecureControl().ClearPrevention();
            }
            catch (OfflineOperationException)
            {
            }
            // Second, apply the DUAL SMU Configuration preset
            try
            {
                // Configure has already realigned with the instrument before these exceptions
                // reach here, so swallowing them leaves consistent local state.
                SecureControl().SetUp();
            }
            catch (OfflineOperationException)
            {
            }
            catch (DualSmuConfigurationChangeForAgN1258ASelectorInputException)
            {
            }
            catch (FailedUnitSetupException)
            {
            }
            catch (GenericSetupException)
            {
            }
            catch (SetupException)
            {
            }
        }

        private static bool SavePreset()
        {
            // Nothing is saved unless both preset and control exist.
            if (preset == null || control == null) return false;
            preset.ListDualHcSmus(control.GetDualHcSmuPresets());
            preset.Save();
            return true;
        }

        private static DualSmuPrivatePreset SecurePreset()
        {
            if (preset != null) return preset;
            else return preset = RecallPreset();
        }

        private static DualSmuPrivatePreset RecallPreset()
        {
            try
            {
                // Falls back to an empty default preset when no stored module is found.
                return (DualSmuPrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(DualSmuPrivatePreset));
            }
            catch (ModuleNotFoundException)
            {
                // Creates a default preset if not found 
                return new DualSmuPrivatePreset();
            }
        }

        private static DualSmuConfigurationControl SecureControl()
        {
            if (control != null) return control;
            else return control = CreateControl();
        }

        private static DualSmuConfigurationControl CreateControl()
        {
            // Building the control also recalls the preset if it is not loaded yet.
            return new DualSmuConfigurationControl(Setup.GlobalContext, SecurePreset().ListDualHcSmus());
        }
    }
}
