/*
 * Manages the instrument's dual high-current SMU pairing through a single DualHcSmuConfiguration,
 * built from the first preset given or from defaults. SetUp runs Configure under CUIO error
 * handling. Online, Configure first reads the instrument's current pairing and writes Cl and a Pch
 * inside a context lock only if that pairing does not already match. Offline, it only updates the
 * local configuration model. When any of the setup exceptions it catches occurs, the real pairing
 * is read back and aligned locally before rethrowing. An operable flag, changed by Sync, Reset and
 * Terminate, is combined with the HC SMU count to report whether the control can be used.
 */
using System.Collections.Generic;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels.Generic;
using Agilent.B1500.InterOpModels.Hpib;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class DualSmuConfigurationControl : Setup, IDualSmuConfigurationControl
    {
        /// <summary>
        /// Set true at construction and by Sync with a non-empty list, cleared by Terminate and
        /// Reset; Operable also requires the HC SMU count test to pass.
        /// </summary>
        private bool operable;
        private PortControl portControl;
        private DualHcSmuConfiguration dualHcSmus;

        public DualSmuConfigurationControl(ISetupContext context)
            : this(context, new List<DualSmuPreset>())
        {
        }

        public DualSmuConfigurationControl(ISetupContext context, List<DualSmuPreset> dualHcSmus) : base(context)
        {
            this.operable = true;
            this.portControl = new PortControl(context);
            // Only index 0 is used, e.g. a list of two presets ignores the second; an empty list
            // gives a default configuration.
            this.dualHcSmus = (dualHcSmus.Count == 0)
                ? new DualHcSmuConfiguration(context)
                : new DualHcSmuConfiguration(context, dualHcSmus[0]);
        }

        bool IDualSmuConfigurationControl.Operable
        {
            // Both conditions must hold: an operable control on a unit with a single HC SMU still
            // reports false.
            get { return operable && this.TestConfiguration(); }
        }

        bool IDualSmuConfigurationControl.Applicable
        {
            // A disabled pairing is always applicable; only an enabled one is checked against the
            // configuration.
            get { return this.TestApplicability(); }
        }

        IDualSmuConfiguration IDualSmuConfigurationControl.DualHcSmus
        {
            get { return this.dualHcSmus; }
        }

        public void Terminate()
        {
            this.operable = false;
        }

        public void Sync(List<DualSmuPreset> presets)
        {
            // An empty list changes nothing, not even the operable flag; the list passes through
            // Verify.NotNull before Count is read.
            if (Verify.NotNull(presets).Count == 0) return;
            this.operable = true;
            this.dualHcSmus.Preset(presets[0]);
        }

        public void Reset()
        {
            // Returns the pairing to a default preset and marks the control not operable until the
            // next non-empty Sync.
            this.operable = false;
            this.dualHcSmus.Preset(new DualSmuPreset());
        }

        void IDualSmuConfigurationControl.Apply()
        {
            this.SetUp();
        }

        public List<DualSmuPreset> GetDualHcSmuPresets()
        {
            // Always yields exactly one element, matching the constructor and Sync, which read
            // only index 0.
            return new List<DualSmuPreset>(new DualSmuPreset[] { this.dualHcSmus.ClonePreset() });
        }

        public void ClearPrevention()
        {
            using (new CuioErrorHandling(this.Context.Cuio))
            {
                this.ClearAgN1258ASelectorAssignments();
            }
        }

        public override void SetUp()
        {
            using (new CuioErrorHandling(this.Context.Cuio))
            {
                this.Configure();
            }
        }

        private bool TestConfiguration()
        {
            // A pair needs at least two HC SMUs, so a count of 0 or 1 gives false.
            return this.Context.Configuration.HcSmus.Count > 1;
        }

        private bool TestApplicability()
        {
            return !this.dualHcSmus.Enabled || this.dualHcSmus.Applicable;
        }

        private void Configure()
        {
            try
            {
                // When offline, the OfflineOperationException handler below applies the
                // configuration to the local model only.
                this.Context.Cuio.AssertOnline();
                this.ConfigureOnline();
            }
            catch (OfflineOperationException)
            {
                this.ConfigureOffline();
            }
            catch (DualSmuConfigurationChangeForAgN1258ASelectorInputException)
            {
                // For each setup failure, the local pairing is realigned with what the instrument
                // reports before rethrowing, so local state follows the hardware rather than the
                // rejected request.
                this.AlignOnline();
                throw;
            }
            catch (FailedUnitSetupException)
            {
                this.AlignOnline();
                throw;
            }
            catch (GenericSetupException)
            {
                this.AlignOnline();
                throw;
            }
            catch (SetupException)
            {
                this.AlignOnline();
                throw;
            }
        }

        private void ConfigureOnline()
        {
            // Skips all writes when dual HC SMUs are unsupported or the instrument already holds
            // the wanted pairing.
            if (this.AlignIfMatchingOnline()) return;
            Pch configuration = new Pch();
            // Ports are idled before reconfiguring; the finally block makes the second Idle call
            // run even when a write or error check throws.
            this.portControl.Idle(true);
            try
            {
                // The lock keeps Cl, the Pch write and the error check together as one sequence on
                // the CUIO.
                using (this.Context.Cuio.LockContext())
                {
                    this.Context.Cuio.Write(new Cl());
                    this.Context.Cuio.Write(configuration);
                    // Checked before Context.Configuration is updated, so an instrument error
                    // leaves the local model unchanged.
                    this.ThrowOnError();
                    this.Context.Configuration.Configure(configuration);
                    this.dualHcSmus.SetUp();
                }
            }
            finally
            {
                this.portControl.Idle();
            }
        }

        private void ConfigureOffline()
        {
            // Offline, nothing is recorded when the CUIO reports no dual HC SMU support.
            if (!this.Context.Cuio.DualHcSmuSupported) return;
            this.Context.Configuration.Configure(new Pch());
            this.dualHcSmus.SetUp();
        }

        private void ClearAgN1258ASelectorAssignments()
        {
            // Error state and buffer are cleared first so that the string read next is the reply
            // to ErmodQ.
            this.Context.Cuio.ClearError();
            this.Context.Cuio.ClearBuffer();
            this.Context.Cuio.Write(new ErmodQ());
            // Erhpa is sent only when the reported digital port mode includes N1258A selector
            // control; otherwise nothing more is written.
            if (!DigitalPortMode.AgN1258ASelectorControl.Test(ErmodQR.Parse(this.Context.Cuio.ReadAsString()).Mode)) return;
            this.Context.Cuio.Write(new Erhpa());
            this.ThrowOnError();
        }

        private bool AlignIfMatchingOnline()
        {
            // Returning true here makes ConfigureOnline treat the unit as already matching and
            // skip all writes.
            if (!this.Context.Cuio.DualHcSmuSupported) return true;
            this.Context.Cuio.ClearBuffer();
            this.Context.Cuio.Write(new PchQ());
            var response = PchQR.Parse(this.Context.Cuio.ReadAsString());
            // If the instrument reports one Pch that dissolves all pairs and no pairing is wanted,
            // only the local model is reset to a default Pch and nothing is written.
            if (DissolvingAll(response.Configuration) && !this.dualHcSmus.Enabled)
            {
                this.Context.Configuration.Configure(new Pch());
                return true;
            }
            return this.dualHcSmus.AlignIfMatching(response.Configuration);
        }

        private void AlignOnline()
        {
            // Same support guard and fresh-buffer query as AlignIfMatchingOnline, but aligns
            // unconditionally.
            if (!this.Context.Cuio.DualHcSmuSupported) return;
            this.Context.Cuio.ClearBuffer();
            this.Context.Cuio.Write(new PchQ());
            var response = PchQR.Parse(this.Context.Cuio.ReadAsString());
            this.dualHcSmus.Align(response.Configuration);
        }

        private static bool DissolvingAll(List<Pch> configuration)
        {
            // True only for exactly one entry that dissolves all pairs; an empty list or two
            // entries give false.
            return (configuration.Count == 1) && configuration[0].DissolvingAll;
        }
    }
}
