using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The correction of the resistance or capacitance references of a gate-charge adapter: each
    /// reference is measured on its calibration path, and the measured values become the
    /// correction the adapter applies.
    /// </summary>
    public class GateChargeAdapterCorrectionItem : IGateChargeAdapterCorrectionItem, IGateChargeAdapterCorrectionMeasurement
    {
        private ISetupContext context;
        private Ergcp.Paths reference;
        private double[] measured;
        private double[] correction;
        private bool running;

        public GateChargeAdapterCorrectionItem(ISetupContext context, Ergcp.Paths reference, int count)
        {
            this.context = context;
            this.reference = reference;
            measured = new double[count];
            correction = new double[count];
            Array.Fill(measured, double.NaN);
            Array.Fill(correction, double.NaN);
        }

        public int Count => measured.Length;
        public IGateChargeAdapterCorrectionMeasurement Measurement => this;
        public Ergcp.Paths Reference => reference;
        /// <summary>
        /// The values the adapter applies; NaN until updated.
        /// </summary>
        public double[] Correction => (double[])correction.Clone();
        internal bool Running => running;

        public void Initialize()
        {
            Array.Fill(measured, double.NaN);
        }

        /// <summary>
        /// Throws InvalidOperationException unless every point is measured.
        /// </summary>
        public void Update()
        {
            if (Array.Exists(measured, double.IsNaN)) { throw new InvalidOperationException("The " + reference + " calibration is not complete."); }
            for (int i = 0; i < measured.Length; i++)
            {
                context.Cuio.Write(new Ergcc { Reference = reference, Point = i, Value = measured[i] });
            }
            Setup.ThrowOnError(context, null);
            correction = (double[])measured.Clone();
        }

        /// <summary>
        /// Switches the adapter to the references of this item.
        /// </summary>
        public void Starting()
        {
            context.Cuio.Write(new Ergcp { Path = reference });
            Setup.ThrowOnError(context, null);
            running = true;
        }

        public void Measure(int id)
        {
            measured[id] = ErgcmQR.Parse(context.Cuio.QueryAsString(new ErgcmQ { Point = id })).Value;
        }

        /// <summary>
        /// Ends the run; the next port idle returns the adapter to its default path.
        /// </summary>
        public void Finishing()
        {
            running = false;
        }

        /// <summary>
        /// Ends the run and forgets what it measured, so that no partial calibration is applied.
        /// </summary>
        public void Abort()
        {
            running = false;
            Initialize();
        }
    }
}
