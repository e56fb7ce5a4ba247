// Stands in for the instrument: the list sweep and the multi-channel sweep. A spot measurement
// measures the outputs as they are forced, a pulsed spot one at the end of the pulses set up, and a
// multi-channel sweep steps all its channels together, a channel given a base pulsing from it at
// each step, as the outputs set to pulse do. Each trigger answers its block from the load model,
// as the staircase sweep does.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        private const int SpotMode = 1;
        private const int PulsedSpotMode = 3;
        private const int MultiChannelSweepMode = 16;

        private Dictionary<int, ChannelSweep> smuPulses = new Dictionary<int, ChannelSweep>();
        private double pulseWidth;
        private SortedDictionary<int, ChannelSweep> channelSweeps = new SortedDictionary<int, ChannelSweep>();
        private double spotClock;

        private void RegisterListSweep()
        {
            // Stands by for a new measurement: the spot time stamps count from here.
            handlers["WNCC"] = p => { spotClock = 0; return null; };
            handlers["PV"] = p => SetPulse(p, false);
            handlers["PI"] = p => SetPulse(p, true);
            handlers["PT"] = p =>
            {
                ParseBetween(p, 0, 0, 655.35);
                double width = ParseBetween(p, 1, 5e-4, 2);
                if (p.Length > 2) { ParseBetween(p, 2, width, 5); }
                pulseWidth = width;
                return null;
            };
            handlers["WNX"] = SetChannelSweep;
            Handler staircase = handlers["XE"];
            handlers["XE"] = p =>
            {
                if (measurementMode == SpotMode || measurementMode == PulsedSpotMode) { return ExecuteSpot(); }
                return measurementMode == MultiChannelSweepMode ? ExecuteMultiChannelSweep() : staircase(p);
            };
        }

        /// <summary>
        /// PV or PI: channel, range, base, pulse and compliance. The channel stands at the base
        /// and pulses at each pulsed measurement.
        /// </summary>
        private string SetPulse(string[] parameters, bool current)
        {
            int channel = SmuChannel(parameters, 0);
            ParseInt(parameters, 1, -2000, 2000);
            double peak = ParseDouble(parameters, 3);
            ChannelSweep source = new ChannelSweep { Channel = channel, Current = current, Start = peak, Stop = peak, Steps = 1, Base = ParseDouble(parameters, 2) };
            source.Compliance = ParsePositive(parameters, 4);
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            smuPulses[channel] = source;
            forces[channel] = source.Standing = source.Force(source.Base.Value);
            return null;
        }

        /// <summary>
        /// The outputs set to pulse that still stand at their base: forcing, setting down or
        /// clearing a channel ends its pulse.
        /// </summary>
        private List<ChannelSweep> PulsedOutputs() => new List<ChannelSweep>(smuPulses.Values).FindAll(source => forces.TryGetValue(source.Channel, out Force force) && force == source.Standing);

        /// <summary>
        /// WNX: N, channel, source (1 voltage, 2 current), mode (1, linear), range, start, stop,
        /// steps, compliance and the base of a pulsing channel. N 1 starts a new multi-channel
        /// sweep.
        /// </summary>
        private string SetChannelSweep(string[] parameters)
        {
            int n = ParseInt(parameters, 0, 1, 10);
            int channel = SmuChannel(parameters, 1);
            ChannelSweep source = new ChannelSweep { Channel = channel, Current = ParseInt(parameters, 2, 1, 2) == 2 };
            ParseInt(parameters, 3, 1, 1);
            ParseInt(parameters, 4, -2000, 2000);
            source.Start = ParseDouble(parameters, 5);
            source.Stop = ParseDouble(parameters, 6);
            source.Steps = ParseInt(parameters, 7, 1, 10001);
            source.Compliance = ParsePositive(parameters, 8);
            source.Base = parameters.Length > 9 ? ParseDouble(parameters, 9) : null;
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            if (n == 1) { channelSweeps.Clear(); }
            channelSweeps[n] = source;
            return null;
        }

        /// <summary>
        /// One record of the outputs as they are, or at the end of the pulse; the time stamp counts
        /// each point's hold, delay and pulse.
        /// </summary>
        private string ExecuteSpot()
        {
            List<ChannelSweep> pulsed = measurementMode == PulsedSpotMode ? PulsedOutputs() : new List<ChannelSweep>();
            if (measurementMode == PulsedSpotMode && pulsed.Count == 0) { throw new ArgumentException("No pulse is set up."); }
            spotClock += hold + delay + (pulsed.Count > 0 ? pulseWidth : 0);
            return Answer(pulsed, 1, step => spotClock);
        }

        private string ExecuteMultiChannelSweep()
        {
            List<ChannelSweep> sweeps = new List<ChannelSweep>(channelSweeps.Values);
            if (sweeps.Count == 0) { throw new ArgumentException("No multi-channel sweep is set up."); }
            if (sweeps.Exists(sweep => sweep.Steps != sweeps[0].Steps)) { throw new ArgumentException("The channels differ in their count of steps."); }
            int steps = sweeps[0].Steps;
            sweeps.AddRange(PulsedOutputs());
            return Answer(sweeps, steps, step => hold + step * delay);
        }

        /// <summary>
        /// Steps the sources, one record a step: each measuring channel's reading, the time stamp
        /// and the value each channel forces; a pulsing source is back at its base after the step.
        /// </summary>
        private string Answer(List<ChannelSweep> sources, int steps, Func<int, double> time)
        {
            if (format != 13) { throw new ArgumentException("Sweep data are sent in format 13 only."); }
            ChannelSweep disconnected = sources.Find(source => !IsConnected(source.Channel));
            if (disconnected != null) { throw new ArgumentException("Channel " + disconnected.Channel + " is not connected."); }
            if (pulseWidth == 0 && sources.Exists(source => source.Base != null)) { throw new ArgumentException("No pulse timing is set up."); }
            List<byte> data = new List<byte>();
            for (int i = 0; i < steps; i++)
            {
                foreach (ChannelSweep source in sources) { forces[source.Channel] = source.Force(source.At(i)); }
                int start = data.Count;
                foreach (int channel in measuring) { AddReading(data, channel); }
                if (timeStamp) { AddDatum(data, 0, time(i), TypeTime, 0); }
                foreach (KeyValuePair<int, Force> force in forces) { AddDatum(data, 0, force.Value.Source, TypeSource, force.Key); }
                if (data.Count > start) { data[data.Count - 8] |= StatusStepEnd; }
                foreach (ChannelSweep source in sources.FindAll(source => source.Base != null)) { forces[source.Channel] = source.Standing ?? source.Force(source.Base.Value); }
            }
            AddDatum(data, StatusDataEnd, 0, 0, 0);
            return SendSweep(data);
        }

        /// <summary>
        /// A channel of a sweep, or an output set to pulse as a sweep of one step; one with a base
        /// pulses from it.
        /// </summary>
        private class ChannelSweep : SweepSource
        {
            public double? Base;
            /// <summary>
            /// What an output set to pulse forces between its pulses.
            /// </summary>
            public Force Standing;

            public double At(int step) => Steps < 2 ? Start : Start + (Stop - Start) * step / (Steps - 1);

            public Force Force(double value) => new Force { Current = Current, Source = value, Compliance = Compliance };
        }
    }
}
