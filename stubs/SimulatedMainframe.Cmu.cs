// Stands in for the instrument: the CMU channels, their open, short and load correction measured
// on a load model behind fixture residuals, and their phase compensation tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        /// <summary>
        /// The error a failed correction or phase compensation run queues.
        /// </summary>
        public const int CmuRunFailed = 3000;

        private static readonly double[] DefaultCorrectionFrequencies = { 1e3, 2e3, 5e3, 1e4, 2e4, 5e4, 1e5, 2e5, 5e5, 1e6, 2e6, 5e6 };

        private bool cmuRunHeld;

        /// <summary>
        /// What one CMU channel holds.
        /// </summary>
        public class CmuChannel
        {
            /// <summary>
            /// One point a frequency of the list: the frequency, then the open (G, B), short (R, X)
            /// and load (R, X) data.
            /// </summary>
            public List<double[]> Points { get; internal set; } = new List<double[]>();
            /// <summary>
            /// The points before the last correction run, for CLCORR to bring back.
            /// </summary>
            internal List<double[]> Held { get; set; } = new List<double[]>();
            /// <summary>
            /// Open, short and load standard: model code, primary, secondary.
            /// </summary>
            public double[][] Standards { get; } = new double[3][];
            /// <summary>
            /// Open, short and load correction switched on.
            /// </summary>
            public bool[] Corrections { get; } = new bool[3];
            public bool PhaseCompensationMeasured { get; set; }
            public bool PhaseCompensationApplied => PhaseCompensationMode != 0;
            /// <summary>
            /// The ADJ mode set: 0 cancelled, 1 applied, 2 applied adaptively.
            /// </summary>
            public int PhaseCompensationMode { get; set; }
            /// <summary>
            /// The AC signal level set, in V.
            /// </summary>
            public double AcLevel { get; set; }
            /// <summary>
            /// Gain and phase by "level,frequency,range".
            /// </summary>
            public Dictionary<string, double[]> Tables { get; } = new Dictionary<string, double[]>();
            public List<double> Frequencies => Points.ConvertAll(point => point[0]);
        }

        /// <summary>
        /// The CMU channels by number.
        /// </summary>
        public Dictionary<int, CmuChannel> Cmus { get; } = new Dictionary<int, CmuChannel>();
        /// <summary>
        /// The device on the CMU terminals: a capacitance, in F, with a parallel conductance, in S.
        /// </summary>
        public double CmuCapacitance { get; set; } = 1e-12;
        public double CmuConductance { get; set; }
        /// <summary>
        /// The fixture in series with the device (ohm, H) and in parallel with it (F).
        /// </summary>
        public double FixtureResistance { get; set; } = 0.05;
        public double FixtureInductance { get; set; } = 2e-8;
        public double FixtureCapacitance { get; set; } = 3e-13;
        /// <summary>
        /// The delay of the CMU cable, in s, which phase compensation makes up for.
        /// </summary>
        public double CmuCableDelay { get; set; } = 8e-9;
        /// <summary>
        /// The signal path code of every CMU.
        /// </summary>
        public int CmuPath { get; set; } = 3;
        /// <summary>
        /// Correction and phase compensation runs fail.
        /// </summary>
        public bool CmuFault { get; set; }
        /// <summary>
        /// Correction and phase compensation runs last until AB.
        /// </summary>
        public bool CmuHold { get; set; }
        /// <summary>
        /// A held correction or phase compensation run waits for AB.
        /// </summary>
        public bool CmuRunHeld
        {
            get { lock (sync) { return cmuRunHeld; } }
        }
        /// <summary>
        /// The last averaging set: mode and coefficient.
        /// </summary>
        public int[] CmuAveraging { get; private set; }

        private void RegisterCmu()
        {
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] != null && units[i].EndsWith("CMU")) { Cmus[i + 1] = new CmuChannel(); }
            }
            handlers["CN"] = p => ForChannels(p, channel => connected[channel] = true);
            handlers["ACV"] = p => { CmuOf(p, 0).AcLevel = ParseBetween(p, 1, 0, 0.25); return null; };
            handlers["ACT"] = p => { CmuAveraging = new[] { ParseInt(p, 0, 0, 2), ParseInt(p, 1, 1, 1023) }; return null; };
            handlers["CLCORR"] = ClearCorrection;
            handlers["CORRL"] = p => AddFrequency(CmuOf(p, 0), ParseBetween(p, 1, 1e3, 5e6));
            handlers["CORRL?"] = p => p.Length < 2 ? CmuOf(p, 0).Points.Count.ToString(CultureInfo.InvariantCulture) : Format(CmuOf(p, 0).Points[ParseInt(p, 1, 1, CmuOf(p, 0).Points.Count) - 1][0]);
            handlers["DCORR"] = SetStandard;
            handlers["CORRST"] = p => { CmuOf(p, 0).Corrections[ParseInt(p, 1, 1, 3) - 1] = ParseInt(p, 2, 0, 1) == 1; return null; };
            handlers["CORR?"] = p => { CmuChannel cmu = CmuOf(p, 0); int type = ParseInt(p, 1, 1, 3); return HoldOr(() => MeasureCorrection(cmu, type)); };
            handlers["CORRDT?"] = p => { CmuChannel cmu = CmuOf(p, 0); return string.Join(",", Array.ConvertAll(cmu.Points[ParseInt(p, 1, 1, cmu.Points.Count) - 1], Format)); };
            handlers["CORRDT"] = SetCorrectionData;
            handlers["ADJ"] = p => { CmuOf(p, 0).PhaseCompensationMode = ParseInt(p, 1, 0, 2); return null; };
            handlers["ADJ?"] = p => { CmuChannel cmu = CmuOf(p, 0); return HoldOr(() => MeasurePhase(cmu)); };
            handlers["XXADJ?"] = p => { ExtendedOnly(); CmuOf(p, 0); return CmuPath.ToString(CultureInfo.InvariantCulture); };
            handlers["XXADJDATA?6"] = p => string.Join(",", Array.ConvertAll(TableEntry(p, null), Format));
            handlers["XXADJDATA6"] = p => { TableEntry(p, new[] { ParseBetween(p, 4, 0, 10), ParseBetween(p, 5, -Math.PI, Math.PI) }); return null; };
        }

        /// <summary>
        /// What the CMU measures at the frequency: the fixture's series residual, then the device
        /// in parallel with the fixture's stray capacitance.
        /// </summary>
        private Complex MeasureImpedance(double frequency)
        {
            Complex? throughCma = MeasureThroughCma(frequency);
            if (throughCma.HasValue) { return throughCma.Value; }
            double omega = 2 * Math.PI * frequency;
            Complex admittance = new Complex(CmuConductance, omega * (CmuCapacitance + FixtureCapacitance));
            return new Complex(FixtureResistance, omega * FixtureInductance) + 1 / admittance;
        }

        /// <summary>
        /// Open data is kept as admittance, short and load data as impedance.
        /// </summary>
        private string MeasureCorrection(CmuChannel cmu, int type)
        {
            cmu.Held = cmu.Points.ConvertAll(point => (double[])point.Clone());
            if (CmuFault)
            {
                PushError(CmuRunFailed, "CMU correction failed.");
                return "1";
            }
            foreach (double[] point in cmu.Points)
            {
                Complex impedance = MeasureImpedance(point[0]);
                Complex value = type == 1 ? 1 / impedance : impedance;
                point[2 * type - 1] = value.Real;
                point[2 * type] = value.Imaginary;
            }
            cmu.Corrections[type - 1] = true;
            return "0";
        }

        private string MeasurePhase(CmuChannel cmu)
        {
            cmu.Tables.Clear();
            cmu.PhaseCompensationMeasured = !CmuFault;
            if (CmuFault)
            {
                PushError(CmuRunFailed, "CMU phase compensation failed.");
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Sets the table entry of "channel,level,frequency,range" to the value given, or, with
        /// null, reads it, measured when first asked for: the gain and the phase the cable delay
        /// takes off.
        /// </summary>
        private double[] TableEntry(string[] parameters, double[] value)
        {
            ExtendedOnly();
            CmuChannel cmu = CmuOf(parameters, 0);
            double frequency = ParseBetween(parameters, 2, 1e3, 5e6);
            string key = Format(ParseBetween(parameters, 1, 0, 0.25)) + "," + Format(frequency) + "," + Format(ParseBetween(parameters, 3, 1, 1e6));
            if (value != null)
            {
                cmu.PhaseCompensationMeasured = true;
                return cmu.Tables[key] = value;
            }
            if (!cmu.PhaseCompensationMeasured) { throw new ArgumentException("No phase compensation measured."); }
            if (!cmu.Tables.TryGetValue(key, out value))
            {
                value = cmu.Tables[key] = new[] { 1 + frequency * CmuCableDelay, 2 * Math.PI * frequency * CmuCableDelay };
            }
            return value;
        }

        private string HoldOr(Func<string> run)
        {
            if (!CmuHold) { return run(); }
            cmuRunHeld = true;
            return null;
        }

        private void AbortCmu()
        {
            if (cmuRunHeld)
            {
                cmuRunHeld = false;
                Reply("2");
            }
        }

        private string ClearCorrection(string[] parameters)
        {
            CmuChannel cmu = CmuOf(parameters, 0);
            switch (ParseInt(parameters, 1, 1, 3))
            {
                case 1: cmu.Points.Clear(); break;
                case 2: cmu.Points = new List<double>(DefaultCorrectionFrequencies).ConvertAll(f => new[] { f, 0, 0, 0, 0, 0, 0 }); break;
                default: cmu.Points = cmu.Held; break;
            }
            return null;
        }

        private string AddFrequency(CmuChannel cmu, double frequency)
        {
            if (!cmu.Frequencies.Contains(frequency)) { cmu.Points.Add(new[] { frequency, 0, 0, 0, 0, 0, 0 }); }
            return null;
        }

        private string SetStandard(string[] parameters)
        {
            CmuChannel cmu = CmuOf(parameters, 0);
            int type = ParseInt(parameters, 1, 1, 3);
            int model = ParseInt(parameters, 2, 100, 400);
            if (model != 100 && model != 400) { throw new ArgumentException("Parameter 3 out of range."); }
            cmu.Standards[type - 1] = new[] { model, ParseBetween(parameters, 3, -1e20, 1e20), ParseBetween(parameters, 4, -1e20, 1e20) };
            return null;
        }

        private string SetCorrectionData(string[] parameters)
        {
            CmuChannel cmu = CmuOf(parameters, 0);
            int index = cmu.Frequencies.IndexOf(ParseBetween(parameters, 1, 1e3, 5e6));
            if (index < 0) { throw new ArgumentException("Frequency not in the list."); }
            for (int i = 1; i < 7; i++) { cmu.Points[index][i] = ParseBetween(parameters, i + 1, -1e20, 1e20); }
            return null;
        }

        private CmuChannel CmuOf(string[] parameters, int index)
        {
            CmuChannel cmu;
            if (!Cmus.TryGetValue(ParseInt(parameters, index, 1, units.Length), out cmu)) { throw new ArgumentException("No CMU on this channel."); }
            return cmu;
        }

        private void ExtendedOnly()
        {
            if (!extended) { throw new ArgumentException("Extended command mode only."); }
        }

        private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}
