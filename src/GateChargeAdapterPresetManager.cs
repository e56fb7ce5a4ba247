/*
 * Keeps one process-wide gate charge adapter preset and control. The preset is recalled from a
 * stored module or made as a default, then rebuilt: on B1506A and B1506X mainframes the adapter
 * and SMU assignments are overwritten from the modules found in the unit configuration.
 * RestorePreset pushes the preset into the control, marks it operable and sets it up, skipping
 * offline units and ignoring missing-selector and invalid-descriptor errors. Sync and Terminate
 * write the control's state back into the preset and save it.
 */
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public static class GateChargeAdapterPresetManager
    {
        private static GateChargeAdapterPrivatePreset preset = null;
        private static GateChargeAdapterControl control = null;

        public static GateChargeAdapterControl Control
        {
            get
            {
                // Created on first access without loading the preset.
                if (control != null) return control;
                else return control = CreateControl();
            }
        }

        public static void Terminate()
        {
            // Saves only if a preset was loaded; it is cleared after a successful save.
            if (preset != null)
            {
                UpdatePreset();
                preset.Save();
                preset = null;
            }
            if (control != null) control.Terminate();
        }

        public static void Sync()
        {
            // The first Sync recalls and rebuilds; later ones write the control state back and
            // save. control.Sync itself does nothing.
            if (preset == null) preset = RecallAndReconstructPreset();
            else
            {
                UpdatePreset();
                preset.Save();
            }
            if (control != null) control.Sync();
        }

        public static void Reset()
        {
            preset = null;
            if (control != null) control.Reset();
        }

        public static void RestorePreset()
        {
            try
            {
                Preset();
            }
            catch (OfflineOperationException)
            {
                // Does not apply configuration if system is offline
            }
        }

        private static void Preset()
        {
            if (preset == null) preset = RecallAndReconstructPreset();
            if (control == null) control = CreateControl();
            
            // Reconstruct test preset
            ReconstructPreset(preset);

            control.Restore(preset.Preset);
            // Marked operable before setup and left so even when SetUp fails with an ignored
            // exception.
            control.Operable = true;

            // Actual detection of the test setup
            if (!control.TestAutoDetection()) return;

            Setup.GlobalContext.Cuio.ClearError();
            try
            {
                // Exceptions other than the two ignored here propagate to RestorePreset, which
                // catches only OfflineOperationException.
                control.SetUp();
            }
            catch (DeviceCapacitanceSelectorNotFoundException)
            {
                // ignore
            }
            catch (InvalidResourceDescriptorException)
            {
                // ignore even if an ID number of SMU, a module name or channel number is invalid
            }
        }

        private static void UpdatePreset()
        {
            if (preset == null || control == null) return;
            // Replaces the stored preset with a new wrapper around the configurator's current
            // state.
            preset.Preset = control.Preserve();
        }

        private static GateChargeAdapterPrivatePreset RecallAndReconstructPreset()
        {
            return ReconstructPreset(RecallPreset());
        }

        private static GateChargeAdapterPrivatePreset RecallPreset()
        {
            try
            {
                return (GateChargeAdapterPrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(GateChargeAdapterPrivatePreset));
            }
            catch (ModuleNotFoundException)
            {
                // Creates a default preset if not found
                return new GateChargeAdapterPrivatePreset();
            }
        }

        private static GateChargeAdapterControl CreateControl()
        {
            return new GateChargeAdapterControl(Setup.GlobalContext);
        }

        public static GateChargeAdapterPrivatePreset ReconstructPreset(GateChargeAdapterPrivatePreset preset)
        {
            // Any other model leaves the preset unchanged.
            switch (Setup.GlobalContext.Configuration.MainFrame.Model)
            {
                case "B1506A":
                case "B1506X":
                    ReconstructB1506APreset(Setup.GlobalContext.Configuration, preset);
                    break;
            }
            return preset;
        }

        public static void ReconstructB1506APreset(UnitConfiguration config, GateChargeAdapterPrivatePreset preset)
        {
            // The adapter is forced to B1506A_N1282A; each SMU assignment below changes only when
            // a matching SMU exists, otherwise the stored value stays.
            preset.Preset.Configuration.Adapter = GateChargeAdapter.B1506A_N1282A;
            ReconstructB1506APresetGateSmu(config, preset);
            ReconstructB1506APresetHvSmu(config, preset);
            ReconstructB1506APresetUhcuHcSmu(config, preset);
            ReconstructB1506APresetCurrentLoadControl(config, preset);
        }

        public static void ReconstructB1506APresetGateSmu(UnitConfiguration config, GateChargeAdapterPrivatePreset preset)
        {
            SmuDescriptorSet smus = config.Map.GetSmuDescriptors<PfSmuQualifier>();
            // The gate SMU is the first PF SMU.
            if (smus.Count > 0) preset.Preset.Configuration.GateSmu = smus[0];
        }

        public static void ReconstructB1506APresetHvSmu(UnitConfiguration config, GateChargeAdapterPrivatePreset preset)
        {
            SmuDescriptorSet smus = config.Map.GetSmuDescriptors<HvSmuQualifier>();
            if (smus.Count > 0) preset.Preset.Configuration.HvSmu = smus[0];
        }

        public static void ReconstructB1506APresetUhcuHcSmu(UnitConfiguration config, GateChargeAdapterPrivatePreset preset)
        {
            SmuDescriptorSet smus;
            // HC units take the first HC SMU; other units take the first UHCU, falling back to a
            // 500 A UHCU, e.g. a unit with no UHCU but one 500 A UHCU gets that one.
            if (config.IsAgB1506A_HC())
            {
                smus = config.Map.GetSmuDescriptors<HcSmuQualifier>();
                if (smus.Count > 0)
                {
                    preset.Preset.Configuration.UhcuHcSmu = smus[0];
                    return;
                }
            }
            else
            {
                smus = config.Map.GetSmuDescriptors<UhcuQualifier>();
                if (smus.Count > 0)
                {
                    preset.Preset.Configuration.UhcuHcSmu = smus[0];
                    return;
                }
                smus = config.Map.GetSmuDescriptors<Uhcu500AQualifier>();
                if (smus.Count > 0) preset.Preset.Configuration.UhcuHcSmu = smus[0];
            }
        }

        public static void ReconstructB1506APresetCurrentLoadControl(UnitConfiguration config, GateChargeAdapterPrivatePreset preset)
        {
            SmuDescriptorSet smus = config.Map.GetSmuDescriptors<PfSmuQualifier>();
            // Needs at least two PF SMUs: with two, index 0 becomes the gate SMU and index 1 the
            // current load control; with one, only the gate SMU is set.
            if (smus.Count >= 2) preset.Preset.Configuration.CurrentLoadControl = smus[1];
        }
    }
}
