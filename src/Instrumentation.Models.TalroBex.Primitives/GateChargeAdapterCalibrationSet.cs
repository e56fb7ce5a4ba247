using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The resistance and capacitance corrections of each kind of gate-charge adapter.
    /// </summary>
    public class GateChargeAdapterCalibrationSet
    {
        // The references of each kind a gate-charge adapter has.
        private const int Resistances = 3;
        private const int Capacitances = 2;

        private Dictionary<GateChargeAdapter, GateChargeAdapterCorrectionItem[]> items = new Dictionary<GateChargeAdapter, GateChargeAdapterCorrectionItem[]>();

        public GateChargeAdapterCalibrationSet(ISetupContext context)
        {
            foreach (GateChargeAdapter adapter in Enum.GetValues<GateChargeAdapter>())
            {
                items[adapter] = new[]
                {
                    new GateChargeAdapterCorrectionItem(context, Ergcp.Paths.Resistance, Resistances),
                    new GateChargeAdapterCorrectionItem(context, Ergcp.Paths.Capacitance, Capacitances),
                };
            }
        }

        public IGateChargeAdapterCorrectionItem GetResistance(GateChargeAdapter adapter) => items[adapter][0];
        public IGateChargeAdapterCorrectionItem GetCapacitance(GateChargeAdapter adapter) => items[adapter][1];

        /// <summary>
        /// Writes the correction the adapter applies to the file: the adapter's kind, then a line
        /// for each point: reference, point, value.
        /// </summary>
        public void Save(GateChargeAdapter adapter, string file)
        {
            List<string> lines = new List<string> { adapter.ToString() };
            foreach (GateChargeAdapterCorrectionItem item in items[adapter])
            {
                for (int i = 0; i < item.Count; i++)
                {
                    lines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:R}", item.Reference, i, item.Correction[i]));
                }
            }
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// A reference of the adapter is being measured.
        /// </summary>
        internal bool Running(GateChargeAdapter adapter) => items[adapter][0].Running || items[adapter][1].Running;
    }
}
