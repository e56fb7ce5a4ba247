// Stands in for the instrument: the C-V sweep. On the trigger the CMU steps its DC bias and, at
// the frequency set, measures its load, a capacitance (which may change with the bias) with a
// parallel conductance, in the impedance model set. Each step's record holds the two parameters,
// while the level monitor is on the DC bias and the AC level applied, and last the bias; an end
// mark follows, all as 8-byte binary datums like the staircase sweep's.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        private const int CvSweepMode = 18;
        private const byte TypePrimary = 4;
        private const byte TypeSecondary = 5;
        private const byte TypeDcBias = 7;
        private const byte TypeAcLevel = 8;
        private static readonly int[] ImpedanceModels = { 1, 2, 100, 400 };

        private SweepSource cvSweep;
        private Dictionary<int, double> cmuFrequencies = new Dictionary<int, double>();
        private int impedanceModel = 100;
        private bool levelMonitor;

        /// <summary>
        /// How much the capacitance on the CMU terminals grows a volt of DC bias, in F/V.
        /// </summary>
        public double CmuCapacitancePerVolt { get; set; }

        private void RegisterCvSweep()
        {
            handlers["WDCV"] = SetCvSweep;
            handlers["FC"] = p => { cmuFrequencies[CvSweepChannel(p, 0)] = ParseBetween(p, 1, 1e3, 5e6); return null; };
            handlers["IMP"] = p =>
            {
                int model = ParseInt(p, 0, 1, 400);
                if (Array.IndexOf(ImpedanceModels, model) < 0) { throw new ArgumentException("Parameter 1 out of range."); }
                impedanceModel = model;
                return null;
            };
            handlers["LMN"] = p => { levelMonitor = ParseInt(p, 0, 0, 1) == 1; return null; };
            handlers["WTDCV"] = p => { ParseBetween(p, 0, 0, 655.35); ParseBetween(p, 1, 0, 65.535); return null; };
        }

        /// <summary>
        /// Parameter index as the channel of a CMU.
        /// </summary>
        private int CvSweepChannel(string[] parameters, int index)
        {
            CmuOf(parameters, index);
            return ParseInt(parameters, index, 1, units.Length);
        }

        /// <summary>
        /// WDCV: channel, mode (1, linear), start, stop and steps. The channel must be connected.
        /// </summary>
        private string SetCvSweep(string[] parameters)
        {
            int channel = CvSweepChannel(parameters, 0);
            ParseInt(parameters, 1, 1, 1);
            SweepSource source = new SweepSource { Channel = channel, Start = ParseBetween(parameters, 2, -25, 25), Stop = ParseBetween(parameters, 3, -25, 25) };
            source.Steps = ParseInt(parameters, 4, 1, 1001);
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            cvSweep = source;
            return null;
        }

        /// <summary>
        /// Steps the DC bias; at each step the load's admittance G + j2πfC gives the parameters
        /// of the impedance model.
        /// </summary>
        private List<byte> ExecuteCvSweep()
        {
            SweepSource source = cvSweep;
            double frequency;
            if (source == null || !measuring.Contains(source.Channel)) { throw new ArgumentException("No C-V sweep is set up."); }
            if (format != 13) { throw new ArgumentException("Sweep data are sent in format 13 only."); }
            if (!IsConnected(source.Channel)) { throw new ArgumentException("Channel " + source.Channel + " is not connected."); }
            if (!cmuFrequencies.TryGetValue(source.Channel, out frequency)) { throw new ArgumentException("No frequency is set."); }
            double omega = 2 * Math.PI * frequency;
            List<byte> data = new List<byte>();
            for (int i = 0; i < source.Steps; i++)
            {
                double bias = source.Steps < 2 ? source.Start : source.Start + (source.Stop - source.Start) * i / (source.Steps - 1);
                Complex admittance = new Complex(CmuConductance, omega * (CmuCapacitance + CmuCapacitancePerVolt * bias));
                Complex impedance = 1 / admittance;
                double[] values;
                switch (impedanceModel)
                {
                    case 1: values = new[] { impedance.Real, impedance.Imaginary }; break;
                    case 2: values = new[] { admittance.Real, admittance.Imaginary }; break;
                    case 100: values = new[] { admittance.Imaginary / omega, admittance.Real }; break;
                    default: values = new[] { impedance.Imaginary / omega, impedance.Real }; break;
                }
                AddDatum(data, 0, values[0], TypePrimary, source.Channel);
                AddDatum(data, 0, values[1], TypeSecondary, source.Channel);
                if (levelMonitor)
                {
                    AddDatum(data, 0, bias, TypeDcBias, source.Channel);
                    AddDatum(data, 0, Cmus[source.Channel].AcLevel, TypeAcLevel, source.Channel);
                }
                AddDatum(data, StatusStepEnd, bias, TypeSource, source.Channel);
            }
            AddDatum(data, StatusDataEnd, 0, 0, 0);
            return data;
        }
    }
}
