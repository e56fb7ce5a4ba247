/*
 * Runs gate charge adapter calibration for resistance and capacitance. Every call resolves its
 * correction item from the adapter the configurator currently preserves, so changing the adapter
 * between calls changes which item is used. Starting, Calibration and Finishing each hold the CUIO
 * context lock for up to 30 seconds while the item's measurement runs, and Finishing then idles
 * the ports. SaveAndApply updates both items and saves them to a file, and Abort sends an abort to
 * the instrument and aborts both measurements.
 */
using System;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class GateChargeAdapterCalibration : Setup, IGateChargeAdapterCalibration
    {
        /// <summary>
        /// Longest wait for the CUIO context lock in each measurement step.
        /// </summary>
        private static readonly TimeSpan contextLockTimeout = TimeSpan.FromSeconds(30);

        private GateChargeAdapterConfigurator configurator;

        public GateChargeAdapterCalibration(ISetupContext context, GateChargeAdapterConfigurator configurator) : base(context)
        {
            Throw.ForNull(configurator);
            this.configurator = configurator;
        }

        int IGateChargeAdapterCalibration.GetCount(GateChargeAdapterCalibrationType type)
        {
            return this.GetCalibrationItem(type).Count;
        }

        void IGateChargeAdapterCalibration.Initialize()
        {
            // Both calibration types are initialized together, whatever type is later measured.
            this.GetCalibrationItem(GateChargeAdapterCalibrationType.Resistance).Initialize();
            this.GetCalibrationItem(GateChargeAdapterCalibrationType.Capacitance).Initialize();
        }

        void IGateChargeAdapterCalibration.Starting(GateChargeAdapterCalibrationType type)
        {
            using(this.Context.Cuio.LockContext(contextLockTimeout))
            {
                this.GetCalibrationItem(type).Measurement.Starting();
            }
        }

        void IGateChargeAdapterCalibration.Calibration(GateChargeAdapterCalibrationType type, int id)
        {
            using(this.Context.Cuio.LockContext(contextLockTimeout))
            {
                this.GetCalibrationItem(type).Measurement.Measure(id);
            }
        }

        void IGateChargeAdapterCalibration.Finishing(GateChargeAdapterCalibrationType type)
        {
            using(this.Context.Cuio.LockContext(contextLockTimeout))
            {
                this.GetCalibrationItem(type).Measurement.Finishing();
            }
            // Ports are idled after the lock is released.
            this.Idle();
        }

        void IGateChargeAdapterCalibration.SaveAndApply(String file)
        {
            GateChargeAdapter adapter = this.configurator.Preserve().Adapter;
            // Both items are updated before Save, so the file holds the updated resistance and
            // capacitance data.
            this.configurator.Calibration.GetResistance(adapter).Update();
            this.configurator.Calibration.GetCapacitance(adapter).Update();
            this.configurator.Calibration.Save(adapter, file);
        }

        void IGateChargeAdapterCalibration.Abort()
        {
            // The instrument abort is written first; both measurements are then aborted whichever
            // one was running.
            this.Context.Cuio.WriteAb();
            GateChargeAdapter adapter = this.configurator.Preserve().Adapter;
            this.configurator.Calibration.GetResistance(adapter).Measurement.Abort();
            this.configurator.Calibration.GetCapacitance(adapter).Measurement.Abort();
        }

        /// <summary>
        /// Nothing to apply here; calibration works only through the interface calls.
        /// </summary>
        public override void SetUp()
        {
            // do nothing
        }

        private IGateChargeAdapterCorrectionItem GetCalibrationItem(GateChargeAdapterCalibrationType type)
        {
            GateChargeAdapter adapter = this.configurator.Preserve().Adapter;
            switch (type)
            {
                case GateChargeAdapterCalibrationType.Resistance:
                    return this.configurator.Calibration.GetResistance(adapter);
                case GateChargeAdapterCalibrationType.Capacitance:
                    return this.configurator.Calibration.GetCapacitance(adapter);
            }
            // Any value other than Resistance or Capacitance reaches this throw.
            throw new ArgumentException(String.Format("Unknown type: {0}", type.ToString()));
        }

        private void Idle()
        {
            // A new PortControl is made for each call.
            PortControl portControl = new PortControl(this.Context);
            portControl.Idle();
        }
    }
}
