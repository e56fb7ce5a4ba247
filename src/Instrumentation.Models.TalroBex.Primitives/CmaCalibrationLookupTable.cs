using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The correction data of one path at one frequency: the open (G, B), short and load (R, X)
    /// the CMU measured.
    /// </summary>
    public class DataEntry
    {
        private double frequency;
        private Complex[] data;

        public DataEntry(double frequency, Complex open, Complex @short, Complex load)
        {
            this.frequency = frequency;
            data = new[] { open, @short, load };
        }

        public double Frequency => frequency;

        public Complex this[CmaCalibrationReferenceType type] => data[(int)type - 1];
    }

    /// <summary>
    /// The correction data of every calibrated path, by path, and the standards it was measured
    /// against.
    /// </summary>
    public class CmaCalibrationLookupTable
    {
        private CmaCalibrationReferenceEntry reference;
        private IDictionary<RouteEntry, IList<DataEntry>> items;

        public CmaCalibrationLookupTable(CmaCalibrationReferenceEntry reference, IDictionary<RouteEntry, IList<DataEntry>> items)
        {
            this.reference = reference;
            this.items = items;
        }

        public CmaCalibrationReferenceEntry Reference => reference;
        public IDictionary<RouteEntry, IList<DataEntry>> Items => items;
    }

    public class LookupTableBuilder
    {
        private CmaCalibrationReferenceEntry reference;
        private Dictionary<RouteEntry, IList<DataEntry>> items = new Dictionary<RouteEntry, IList<DataEntry>>();

        public LookupTableBuilder(CmaCalibrationReferenceEntry reference)
        {
            this.reference = reference;
        }

        /// <summary>
        /// A path registered again replaces its data.
        /// </summary>
        public void Register(RouteEntry route, DataEntry[] data)
        {
            items[route] = data;
        }

        public CmaCalibrationLookupTable Build() => new CmaCalibrationLookupTable(reference, new Dictionary<RouteEntry, IList<DataEntry>>(items));
    }
}
