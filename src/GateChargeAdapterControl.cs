/*
 * Exposes the gate charge adapter configurator and its calibration as one setup object. SetUp
 * delegates to the configurator, and Preserve and Restore convert its state through
 * GateChargeAdapterPreset. The constructor subscribes to the static PortControl.Idled event, so
 * each idle resets the configurator's default path. Terminate, Sync and Reset do nothing, and
 * Operable is set by the caller.
 */
using System;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class GateChargeAdapterControl : Setup, IGateChargeAdapterControl
    {
        private bool operable;
        private GateChargeAdapterConfigurator configurator;
        private GateChargeAdapterCalibration calibration;

        public GateChargeAdapterControl(ISetupContext context) : base(context)
        {
            this.configurator = new GateChargeAdapterConfigurator(context);
            // Calibration shares this configurator, so calibration items follow the adapter this
            // control is configured for.
            this.calibration = new GateChargeAdapterCalibration(context, this.configurator);
            // The static event keeps a reference to this instance, and SetDefaultPath runs on
            // every port idle.
            PortControl.Idled += this.SetDefaultPath;
        }

        IGateChargeAdapterConfigurator IGateChargeAdapterControl.Configurator
        {
            get{ return this.configurator; }
        }

        IGateChargeAdapterCalibration IGateChargeAdapterControl.Calibration
        {
            get{ return this.calibration; }
        }

        public GateChargeAdapterPreset Preserve()
        {
            return new GateChargeAdapterPreset(this.configurator.Preserve());
        }

        public bool Operable
        {
            get{ return this.operable; }
            set{ this.operable = value; }
        }

        public IGateChargeMeasurement Measurement
        {
            get{ return this.configurator.Measurement; }
        }

        public void Restore(GateChargeAdapterPreset preset)
        {
            // A null preset is rejected before the configurator is touched.
            Throw.ForNull(preset);
            this.configurator.Restore(preset.Configuration);
        }

        public void Terminate()
        {
        }

        public void Sync()
        {
        }

        public void Reset()
        {
        }

        public override void SetUp()
        {
            this.configurator.SetUp();
        }

        public bool TestAutoDetection()
        {
            // Always true, so the preset manager always goes on to SetUp.
            return true;
        }

        public void SetDefaultPath(Object sender, EventArgs e)
        {
            this.configurator.SetDefaultPath();
        }
    }
}
