/*
 * Writes a calibration lookup table to a text file and reads one back as a new table. Export
 * writes the reference record first, then for each path a route record followed by that path's
 * data lines. Import walks the lines in order and remembers the list of the latest route record,
 * so each following unlabelled line joins that path. Join and Read share one layout: a complex
 * value takes two adjacent fields, real then imaginary, so the three values of a record fill
 * fields 1 to 6.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Keeps a CMA calibration table as text, one record a line, values separated by commas in
    /// the invariant culture, so that every number reads back bit for bit:
    /// <c>reference,open re,open im,short re,short im,load re,load im</c>, then for each path
    /// <c>route,cmhl,acgs,bias,guard</c> followed by its points
    /// <c>frequency,open re,open im,short re,short im,load re,load im</c>.
    /// </summary>
    public static class CmaCalibrationTableIO
    {
        private const string ReferenceRecord = "reference";
        private const string RouteRecord = "route";

        public static void Export(CmaCalibrationLookupTable table, string path)
        {
            CmaCalibrationReferenceEntry reference = table.Reference;
            // Import takes a reference record wherever it appears; it is written first here only
            // by order of the list.
            List<string> lines = new List<string> { Join(ReferenceRecord, reference.Open, reference.Short, reference.Load) };
            foreach (KeyValuePair<RouteEntry, IList<DataEntry>> item in table.Items)
            {
                RouteEntry route = item.Key;
                lines.Add(string.Join(",", RouteRecord, route.CMhl, route.ACgs, route.Bias, route.Guard));
                foreach (DataEntry entry in item.Value)
                {
                    // The frequency goes through Format like the complex parts, and a path's
                    // points keep the order of its list.
                    lines.Add(Join(Format(entry.Frequency), entry[CmaCalibrationReferenceType.Open], entry[CmaCalibrationReferenceType.Short], entry[CmaCalibrationReferenceType.Load]));
                }
            }
            // An existing file at the path is overwritten.
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// A missing or empty file gives a table without paths and with zero standards.
        /// </summary>
        public static CmaCalibrationLookupTable Import(string path)
        {
            // The standards stay zero until a reference record is read, and a later reference
            // record replaces an earlier one.
            CmaCalibrationReferenceEntry reference = new CmaCalibrationReferenceEntry(new Complex(), new Complex(), new Complex());
            Dictionary<RouteEntry, IList<DataEntry>> items = new Dictionary<RouteEntry, IList<DataEntry>>();
            // Holds the list of the path named by the latest route record; each data line is
            // appended to it.
            List<DataEntry> entries = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] fields = line.Split(',');
                if (fields[0] == ReferenceRecord)
                {
                    reference = new CmaCalibrationReferenceEntry(Read(fields, 1), Read(fields, 3), Read(fields, 5));
                }
                else if (fields[0] == RouteRecord)
                {
                    RouteEntry route = new RouteEntry((CmaPath.CMhl)int.Parse(fields[1], CultureInfo.InvariantCulture), (CmaPath.ACgs)int.Parse(fields[2], CultureInfo.InvariantCulture),
                        (CmaPath.Bias)int.Parse(fields[3], CultureInfo.InvariantCulture), (CmaPath.Guard)int.Parse(fields[4], CultureInfo.InvariantCulture));
                    // A route that appears twice starts a fresh list, so only the points after its
                    // last route record are kept.
                    items[route] = entries = new List<DataEntry>();
                }
                else if (line.Length > 0)
                {
                    entries.Add(new DataEntry(double.Parse(fields[0], CultureInfo.InvariantCulture), Read(fields, 1), Read(fields, 3), Read(fields, 5)));
                }
            }
            return new CmaCalibrationLookupTable(reference, items);
        }

        /// <summary>
        /// For example, head "reference" with (1,2), (3,4), (5,6) gives "reference,1,2,3,4,5,6".
        /// </summary>
        private static string Join(string head, params Complex[] values)
        {
            List<string> fields = new List<string> { head };
            foreach (Complex value in values)
            {
                fields.Add(Format(value.Real));
                fields.Add(Format(value.Imaginary));
            }
            return string.Join(",", fields);
        }

        /// <summary>
        /// Read(fields, 3) takes field 3 as the real part and field 4 as the imaginary part.
        /// </summary>
        private static Complex Read(string[] fields, int index)
        {
            return new Complex(double.Parse(fields[index], CultureInfo.InvariantCulture), double.Parse(fields[index + 1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The invariant culture keeps the decimal point a '.', so a comma in the line only ever
        /// separates fields.
        /// </summary>
        private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}
