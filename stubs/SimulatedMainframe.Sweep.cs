// Stands in for the instrument: the staircase sweep. On the trigger it steps the sweep source, and
// a synchronous source with it, into its load and sends one record per step, with each measuring
// channel's reading, the time stamp and the forced values, then an end mark, all as 8-byte binary
// datums. A pulsed sweep pulses its sources from their bases, and a sweep with pulsed biases
// pulses the outputs set to pulse, at each step.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        private const int StatusCompliance = 0x02;
        private const int StatusStepEnd = 0x40;
        private const int StatusDataEnd = 0x80;
        private const byte TypeCurrent = 0;
        private const byte TypeVoltage = 1;
        private const byte TypeTime = 2;
        private const byte TypeSource = 3;
        private const int StaircaseMode = 2;
        private const int PulsedSweepMode = 4;
        private const int PulsedBiasMode = 5;

        private ChannelSweep sweepSource;
        private ChannelSweep synchronous;
        private int measurementMode;
        private List<int> measuring = new List<int>();
        private bool timeStamp;
        private double hold;
        private double delay;
        private byte[] heldData;
        private Timer release;

        /// <summary>
        /// How long after the trigger a sweep's data come; an abort before then drops them.
        /// </summary>
        public TimeSpan SweepTime { get; set; }

        /// <summary>
        /// True while a sweep's data wait for the sweep time.
        /// </summary>
        public bool Sweeping
        {
            get { lock (sync) { return heldData != null; } }
        }

        private void RegisterSweep()
        {
            handlers["WV"] = p => SetSweep(p, false, false);
            handlers["WI"] = p => SetSweep(p, true, false);
            handlers["PWV"] = p => SetSweep(p, false, true);
            handlers["PWI"] = p => SetSweep(p, true, true);
            handlers["WSV"] = p => SetSynchronous(p, false);
            handlers["WSI"] = p => SetSynchronous(p, true);
            handlers["WT"] = p => { hold = ParseBetween(p, 0, 0, 655.35); delay = ParseBetween(p, 1, 0, 65.535); return null; };
            handlers["WAT"] = p => { ParseInt(p, 0, 1, 2); ParseBetween(p, 1, 0, 10); return null; };
            handlers["MM"] = SetMeasurement;
            handlers["TSC"] = p => { timeStamp = ParseInt(p, 0, 0, 1) == 1; return null; };
            handlers["XE"] = p => Execute();
            handlers["ERRMSK"] = p => { ParseInt(p, 0, 0, 999); ParseInt(p, 1, 0, 1); return null; };
            handlers["XXPARAM3"] = p =>
            {
                if (!extended) { throw new ArgumentException("XXPARAM3 needs the extended command mode."); }
                ParseInt(p, 0, 0, 1);
                return null;
            };
        }

        /// <summary>
        /// WV or WI: channel, mode (1, linear), range, start, stop, steps and compliance; PWV and
        /// PWI take the base after the range. The channel must be connected. It ends the
        /// synchronous sweep of the sweep before.
        /// </summary>
        private string SetSweep(string[] parameters, bool current, bool pulsed)
        {
            int channel = SmuChannel(parameters, 0);
            ParseInt(parameters, 1, 1, 1);
            ParseInt(parameters, 2, -2000, 2000);
            int start = pulsed ? 4 : 3;
            ChannelSweep source = new ChannelSweep { Channel = channel, Current = current, Start = ParseDouble(parameters, start), Stop = ParseDouble(parameters, start + 1) };
            source.Base = pulsed ? ParseDouble(parameters, 3) : null;
            source.Steps = ParseInt(parameters, start + 2, 1, 10001);
            source.Compliance = ParsePositive(parameters, start + 3);
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            sweepSource = source;
            synchronous = null;
            return null;
        }

        /// <summary>
        /// WSV or WSI: channel, range, start, stop, compliance and the base when it pulses with
        /// the primary sweep, which it steps with; the channel must be connected and another.
        /// </summary>
        private string SetSynchronous(string[] parameters, bool current)
        {
            int channel = SmuChannel(parameters, 0);
            ParseInt(parameters, 1, -2000, 2000);
            ChannelSweep source = new ChannelSweep { Channel = channel, Current = current, Start = ParseDouble(parameters, 2), Stop = ParseDouble(parameters, 3) };
            source.Compliance = ParsePositive(parameters, 4);
            source.Base = parameters.Length > 5 ? ParseDouble(parameters, 5) : null;
            if (sweepSource == null || sweepSource.Channel == channel) { throw new ArgumentException("No primary sweep on another channel is set up."); }
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            synchronous = source;
            return null;
        }

        private string SetMeasurement(string[] parameters)
        {
            int mode = ParseInt(parameters, 0, 1, CvSweepMode);
            List<int> channels = new List<int>();
            for (int i = 1; i < parameters.Length; i++) { channels.Add(mode == CvSweepMode ? CvSweepChannel(parameters, i) : SmuChannel(parameters, i)); }
            measurementMode = mode;
            measuring = channels;
            return null;
        }

        /// <summary>
        /// Steps the sweep source with the synchronous one, a pulsed sweep pulsing them and a
        /// sweep with pulsed biases the outputs set to pulse; each step's readings come from the
        /// load model, a current held at its compliance marked so.
        /// </summary>
        private string Execute()
        {
            if (measurementMode == CvSweepMode) { return SendSweep(ExecuteCvSweep()); }
            ChannelSweep source = sweepSource;
            bool pulsedSweep = measurementMode == PulsedSweepMode;
            if (source == null || (measurementMode != StaircaseMode && measurementMode != PulsedBiasMode && !pulsedSweep) || (source.Base != null) != pulsedSweep)
            {
                throw new ArgumentException("No staircase sweep of the measurement mode is set up.");
            }
            List<ChannelSweep> sources = new List<ChannelSweep> { source };
            if (synchronous != null)
            {
                synchronous.Steps = source.Steps;
                sources.Add(synchronous);
            }
            if (measurementMode == PulsedBiasMode)
            {
                List<ChannelSweep> pulsed = PulsedOutputs();
                if (pulsed.Count == 0) { throw new ArgumentException("No output is set to pulse."); }
                sources.AddRange(pulsed);
            }
            return Answer(sources, source.Steps, step => hold + step * delay);
        }

        /// <summary>
        /// Sends a sweep's data, after the sweep time when one is set.
        /// </summary>
        private string SendSweep(List<byte> data)
        {
            if (SweepTime > TimeSpan.Zero)
            {
                heldData = data.ToArray();
                release = new Timer(state => ReleaseSweep(), null, SweepTime, Timeout.InfiniteTimeSpan);
            }
            else
            {
                output.AddRange(data);
                Monitor.PulseAll(sync);
            }
            return null;
        }

        /// <summary>
        /// The channel's reading from the load model: the current, or the voltage when it forces
        /// a current, marked when held at the compliance.
        /// </summary>
        private void AddReading(List<byte> data, int channel) => AddReading(data, channel, forces.TryGetValue(channel, out Force force) && force.Current);

        private void ReleaseSweep()
        {
            lock (sync)
            {
                if (heldData == null) { return; }
                output.AddRange(heldData);
                heldData = null;
                RunHeld();
                Monitor.PulseAll(sync);
            }
        }

        private void AbortSweep()
        {
            heldData = null;
            release?.Dispose();
        }

        /// <summary>
        /// One datum on the smallest range, from the lowest code given, whose full scale,
        /// 10^(code - 20) of its unit, holds the value.
        /// </summary>
        private static void AddDatum(List<byte> data, int status, double value, byte type, int channel, int lowest = 1)
        {
            int code = value == 0 ? lowest : Math.Clamp((int)Math.Ceiling(Math.Log10(Math.Abs(value))) + 20, lowest, 40);
            int count = (int)Math.Round(value / Math.Pow(10, code - 20) * 1e6);
            data.AddRange(new byte[] { (byte)status, (byte)code, (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count, type, (byte)channel });
        }

        private static double ParseBetween(string[] parameters, int index, double min, double max)
        {
            double value = ParseDouble(parameters, index);
            if (value < min || value > max) { throw new ArgumentException("Parameter " + (index + 1) + " out of range."); }
            return value;
        }

        /// <summary>
        /// The staircase a sweep channel forces.
        /// </summary>
        private class SweepSource
        {
            public int Channel;
            public bool Current;
            public double Start;
            public double Stop;
            public int Steps;
            public double Compliance;
        }
    }
}
