// Stands in for the instrument: the sampling, the spot measurement and the pulse generator units.
// A sampling sends one record per sample as its time comes: each sampled channel's reading from
// the load model, the time stamp from the interval and the sample's number, then an end mark
// unless the data go in bulk. The pulse generator keeps its pulse settings and its run, which
// ends by itself after a burst or a duration.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        private const int SamplingMode = 10;
        private const byte TypeIndex = 6;
        /// <summary>
        /// Samples faster than this, in s, are sent only in bulk.
        /// </summary>
        private const double HighSpeedInterval = 0.002;

        private double samplingHold;
        private double samplingInterval;
        private int samplingCount;
        private bool bulkTransfer;
        private List<byte[]> samples;
        private int samplesSent;
        private Stopwatch samplingClock;
        private Timer samplingTimer;

        private double pulsePeriod;
        private Dictionary<int, double[]> pulses = new Dictionary<int, double[]>();
        private int runMode;
        private double runCondition;
        private Stopwatch pulseClock;
        private double pulseStop;

        /// <summary>
        /// True while a sampling has samples to send.
        /// </summary>
        public bool Sampling
        {
            get { lock (sync) { return samples != null; } }
        }

        /// <summary>
        /// True while the pulse generator outputs run.
        /// </summary>
        public bool Pulsing
        {
            get { lock (sync) { PulseTime(out bool running); return running; } }
        }

        /// <summary>
        /// The count of pulses since the last start of the outputs.
        /// </summary>
        public double Pulses
        {
            get { lock (sync) { return PulseCount(out bool running); } }
        }

        private void RegisterSampling()
        {
            handlers["MT"] = p =>
            {
                double hold = ParseBetween(p, 0, 0, 655.35), interval = ParseBetween(p, 1, 1e-4, 65.535);
                samplingCount = ParseInt(p, 2, 1, 100001);
                samplingHold = hold;
                samplingInterval = interval;
                return null;
            };
            handlers["TTI"] = p => Spot(p, false);
            handlers["TTV"] = p => Spot(p, true);
            // The sampling shares the execute, the transfer mode and the abort with the sweep.
            Handler sweep = handlers["XE"];
            handlers["XE"] = p => measurementMode == SamplingMode ? StartSampling() : sweep(p);
            Handler transfer = handlers["XXPARAM3"];
            handlers["XXPARAM3"] = p => { transfer(p); bulkTransfer = p[0] == "1"; return null; };
            Handler abort = handlers["AB"];
            handlers["AB"] = p => { StopSampling(); return abort(p); };
            handlers["SPPER"] = p => { pulsePeriod = ParseBetween(p, 0, 2e-8, 10); return null; };
            handlers["SPT"] = p =>
            {
                int channel = SpguOutput(p, 0);
                double delay = ParseBetween(p, 1, 0, 10), width = ParseBetween(p, 2, 1e-8, 10);
                if (delay + width > pulsePeriod) { throw new ArgumentException("The pulse does not fit in the period."); }
                Pulse(channel)[0] = delay;
                Pulse(channel)[1] = width;
                return null;
            };
            handlers["SPV"] = p =>
            {
                int channel = SpguOutput(p, 0);
                double low = ParseBetween(p, 1, -40, 40), high = ParseBetween(p, 2, -40, 40);
                Pulse(channel)[2] = low;
                Pulse(channel)[3] = high;
                return null;
            };
            handlers["SPRM"] = p =>
            {
                int mode = ParseInt(p, 0, 0, 2);
                runCondition = mode == 1 ? ParseInt(p, 1, 1, int.MaxValue) : mode == 2 ? ParseBetween(p, 1, 1e-6, 1e6) : 0;
                runMode = mode;
                return null;
            };
            handlers["SRP"] = p =>
            {
                if (pulses.Count == 0 || pulsePeriod == 0) { throw new ArgumentException("No pulse is set up."); }
                pulseClock = Stopwatch.StartNew();
                pulseStop = double.PositiveInfinity;
                return null;
            };
            handlers["SPP"] = p => { pulseStop = PulseTime(out bool running); return null; };
            handlers["SPST?"] = p =>
            {
                double count = PulseCount(out bool running);
                return (running ? "1," : "0,") + count.ToString(CultureInfo.InvariantCulture);
            };
        }

        /// <summary>
        /// Snapshots the sampled channels' readings and sends a record at each sample's time.
        /// </summary>
        private string StartSampling()
        {
            if (format != 13) { throw new ArgumentException("Sampling data are sent in format 13 only."); }
            if (samplingCount == 0 || measuring.Count == 0) { throw new ArgumentException("No sampling is set up."); }
            if (samplingInterval < HighSpeedInterval && !bulkTransfer) { throw new ArgumentException("Samples this fast are sent in bulk only."); }
            List<byte> readings = new List<byte>();
            foreach (int channel in measuring)
            {
                if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
                AddReading(readings, channel);
            }
            samples = new List<byte[]>();
            for (int i = 0; i < samplingCount; i++)
            {
                List<byte> record = new List<byte>(readings);
                if (timeStamp) { AddDatum(record, 0, samplingHold + i * samplingInterval, TypeTime, 0); }
                AddDatum(record, StatusStepEnd, i + 1, TypeIndex, 0);
                samples.Add(record.ToArray());
            }
            samplesSent = 0;
            samplingClock = Stopwatch.StartNew();
            TimeSpan tick = TimeSpan.FromMilliseconds(Math.Max(1, samplingInterval * 1000));
            samplingTimer = new Timer(state => SendSamples(), null, TimeSpan.Zero, tick);
            return null;
        }

        private void SendSamples()
        {
            lock (sync)
            {
                if (samples == null) { return; }
                double elapsed = samplingClock.Elapsed.TotalSeconds;
                while (samplesSent < samples.Count && samplingHold + samplesSent * samplingInterval <= elapsed) { output.AddRange(samples[samplesSent++]); }
                if (samplesSent == samples.Count)
                {
                    if (!bulkTransfer) { AddDatum(output, StatusDataEnd, 0, 0, 0); }
                    StopSampling();
                    RunHeld();
                }
                Monitor.PulseAll(sync);
            }
        }

        private void StopSampling()
        {
            samples = null;
            samplingTimer?.Dispose();
        }

        /// <summary>
        /// TTI or TTV: the channel's current or voltage once, as a binary datum.
        /// </summary>
        private string Spot(string[] parameters, bool voltage)
        {
            int channel = SmuChannel(parameters, 0);
            if (format != 13) { throw new ArgumentException("Spot data are sent in format 13 only."); }
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            AddReading(output, channel, voltage);
            Monitor.PulseAll(sync);
            return null;
        }

        /// <summary>
        /// The channel's voltage or current from the load model, marked when the output is held at
        /// its compliance.
        /// </summary>
        private void AddReading(List<byte> data, int channel, bool voltage)
        {
            bool atCompliance = forces.TryGetValue(channel, out Force force) && Math.Abs(force.Source * (force.Current ? Loads[channel] : 1 / Loads[channel])) > force.Compliance;
            double reading = voltage ? OutputVoltage(channel) : OutputCurrent(channel) + Leakages[channel];
            AddDatum(data, atCompliance ? StatusCompliance : 0, reading, voltage ? TypeVoltage : TypeCurrent, channel, voltage ? 1 : LowestCurrentRange(channel));
        }

        /// <summary>
        /// The time the pulse outputs have run, in s, up to the end of the burst or duration or to
        /// the stop; 0 before the first start.
        /// </summary>
        private double PulseTime(out bool running)
        {
            running = false;
            if (pulseClock == null) { return 0; }
            double end = Math.Min(pulseStop, runMode == 1 ? runCondition * pulsePeriod : runMode == 2 ? runCondition : double.PositiveInfinity);
            double time = pulseClock.Elapsed.TotalSeconds;
            running = time < end;
            return Math.Min(time, end);
        }

        /// <summary>
        /// The pulses begun in the time the outputs have run, up to a burst's count.
        /// </summary>
        private double PulseCount(out bool running)
        {
            double time = PulseTime(out running);
            double count = pulseClock == null ? 0 : Math.Ceiling(Math.Round(time / pulsePeriod, 9));
            return runMode == 1 ? Math.Min(count, runCondition) : count;
        }

        private double[] Pulse(int channel)
        {
            if (!pulses.ContainsKey(channel)) { pulses[channel] = new double[4]; }
            return pulses[channel];
        }

        /// <summary>
        /// Parameter index as a pulse generator output: ten times the unit's slot plus 1 or 2.
        /// </summary>
        private int SpguOutput(string[] parameters, int index)
        {
            int channel = ParseInt(parameters, index, 11, units.Length * 10 + 2);
            if (channel % 10 < 1 || channel % 10 > 2 || units[channel / 10 - 1] != "SPGU") { throw new ArgumentException("No pulse generator output " + channel + "."); }
            return channel;
        }
    }
}
