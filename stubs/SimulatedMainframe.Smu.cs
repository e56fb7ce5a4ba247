// Stands in for the instrument: the SMU channels, their outputs into a load resistor and current
// measurement, the output setting limits and the pairing of high-current SMUs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        /// <summary>
        /// The current every SMU channel leaks at 0 V unless a test sets another, in A.
        /// </summary>
        public const double DefaultLeakage = 5e-14;
        /// <summary>
        /// The resistor on every SMU channel's output unless a test sets another, in ohms.
        /// </summary>
        public const double DefaultLoad = 1e6;

        private HashSet<int> smuChannels = new HashSet<int>();
        private Dictionary<int, bool> connected = new Dictionary<int, bool>();
        private Dictionary<int, Force> forces = new Dictionary<int, Force>();
        private int format = 1;
        private double[] limits = { 200, 1 };
        private List<int[]> pairs = new List<int[]>();

        /// <summary>
        /// The leakage of each SMU channel, in A.
        /// </summary>
        public Dictionary<int, double> Leakages { get; } = new Dictionary<int, double>();
        /// <summary>
        /// The load resistor on each SMU channel's output, in ohms.
        /// </summary>
        public Dictionary<int, double> Loads { get; } = new Dictionary<int, double>();

        public bool IsConnected(int channel) => connected.TryGetValue(channel, out bool on) && on;

        /// <summary>
        /// The voltage at the channel's output, in V.
        /// </summary>
        public double OutputVoltage(int channel) => Output(channel, true);

        /// <summary>
        /// The current the channel drives into its load, in A.
        /// </summary>
        public double OutputCurrent(int channel) => Output(channel, false);

        private void RegisterSmu()
        {
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] != null && units[i].EndsWith("SMU"))
                {
                    smuChannels.Add(i + 1);
                    Leakages[i + 1] = DefaultLeakage;
                    Loads[i + 1] = DefaultLoad;
                }
            }
            // CNX, CL and DZ take the channel of any unit.
            handlers["CNX"] = p => { foreach (string c in p) { connected[UnitChannel(new[] { c }, 0)] = true; } return null; };
            handlers["CL"] = p => ForChannels(p.Length == 0 ? AllChannels() : p, channel => { connected[channel] = false; forces.Remove(channel); });
            handlers["IN"] = p => ForChannels(p, channel => forces.Remove(channel));
            handlers["DZ"] = p => ForChannels(p, channel => forces.Remove(channel));
            handlers["WZ?"] = p => new List<int>(forces.Keys).TrueForAll(channel => OutputVoltage(channel) == 0) ? "1" : "0";
            handlers["DV"] = p => ForceOutput(p, false);
            handlers["DI"] = p => ForceOutput(p, true);
            handlers["SSRX"] = p => { SmuChannel(p, 0); ParseInt(p, 1, 0, 1); return null; };
            handlers["AAD"] = p => { SmuChannel(p, 0); ParseInt(p, 1, 0, 1); return null; };
            handlers["AIT"] = p => { ParseInt(p, 0, 0, 1); ParseInt(p, 1, 0, 2); ParseInt(p, 2, 1, 1023); return null; };
            handlers["FMT"] = p => { format = ParseInt(p, 0, 1, 13); return null; };
            handlers["TI"] = MeasureCurrent;
            handlers["LIM"] = p => { limits[ParseInt(p, 0, 1, 2) - 1] = ParsePositive(p, 1); return null; };
            handlers["LIM?"] = p => limits[ParseInt(p, 0, 1, 2) - 1].ToString("R", CultureInfo.InvariantCulture);
            handlers["PCH"] = Pair;
            handlers["PCH?"] = p => pairs.Count == 0 ? "0" : string.Join(";", pairs.ConvertAll(pair => pair[0] + "," + pair[1]));
        }

        /// <summary>
        /// The current at the channel's output on the range given: the current into the load, plus
        /// the leakage. Sent as 8 binary bytes after FMT 13, else as text.
        /// </summary>
        private string MeasureCurrent(string[] parameters)
        {
            int channel = SmuChannel(parameters, 0);
            int range = ParseInt(parameters, 1, -20, 20);
            if (Math.Abs(range) < 8) { throw new ArgumentException("Parameter 2 out of range."); }
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            double current = Leakages[channel] + OutputCurrent(channel);
            if (format != 13) { return current.ToString("R", CultureInfo.InvariantCulture); }
            double fullScale = Math.Pow(10, Math.Abs(range) - 20);
            bool overflow = Math.Abs(current) > fullScale;
            int count = overflow ? 0 : (int)Math.Round(current / fullScale * 1e6);
            output.AddRange(new byte[] { (byte)(overflow ? 1 : 0), (byte)(sbyte)range, (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count, 0, (byte)channel });
            System.Threading.Monitor.PulseAll(sync);
            return null;
        }

        /// <summary>
        /// DV or DI: channel, range, output and the compliance, which may be left out. The channel
        /// must be connected.
        /// </summary>
        private string ForceOutput(string[] parameters, bool current)
        {
            int channel = SmuChannel(parameters, 0);
            ParseInt(parameters, 1, -2000, 2000);
            double output = ParseDouble(parameters, 2);
            double compliance = parameters.Length > 3 ? ParsePositive(parameters, 3) : double.PositiveInfinity;
            if (!IsConnected(channel)) { throw new ArgumentException("Channel " + channel + " is not connected."); }
            forces[channel] = new Force { Current = current, Source = output, Compliance = compliance };
            return null;
        }

        /// <summary>
        /// The forced quantity makes the other through the load resistor; when the other passes
        /// the compliance, the compliance holds and the forced one follows from it.
        /// </summary>
        private double Output(int channel, bool voltage)
        {
            Force force;
            if (!forces.TryGetValue(channel, out force)) { return 0; }
            double ratio = force.Current ? Loads[channel] : 1 / Loads[channel];
            double forced = force.Source;
            double other = forced * ratio;
            if (Math.Abs(other) > force.Compliance)
            {
                other = Math.Sign(other) * force.Compliance;
                forced = other / ratio;
            }
            return voltage == force.Current ? other : forced;
        }

        /// <summary>
        /// The code of the lowest range the SMU measures a current on: 1 pA on the ASU
        /// high-resolution SMU, 10 pA on the high-resolution SMU, 1 nA on every other.
        /// </summary>
        private int LowestCurrentRange(int channel) => units[channel - 1] == "ASHRSMU" ? 8 : units[channel - 1] == "HRSMU" ? 9 : 11;

        private string Pair(string[] parameters)
        {
            if (parameters.Length == 0)
            {
                pairs.Clear();
                return null;
            }
            int master = SmuChannel(parameters, 0);
            int slave = SmuChannel(parameters, 1);
            if (master == slave || units[master - 1] != "HCSMU" || units[slave - 1] != "HCSMU")
            {
                throw new ArgumentException("Only two high-current SMUs pair.");
            }
            pairs.Add(new[] { master, slave });
            return null;
        }

        private string ForChannels(string[] parameters, Action<int> action)
        {
            int[] channels = new int[parameters.Length];
            for (int i = 0; i < parameters.Length; i++) { channels[i] = UnitChannel(parameters, i); }
            foreach (int channel in channels) { action(channel); }
            return null;
        }

        private string[] AllChannels() => new List<int>(smuChannels).ConvertAll(c => c.ToString(CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Parameter index as the channel of an installed unit.
        /// </summary>
        private int UnitChannel(string[] parameters, int index)
        {
            int channel = ParseInt(parameters, index, 1, units.Length);
            if (units[channel - 1] == null) { throw new ArgumentException("No unit on channel " + channel + "."); }
            return channel;
        }

        /// <summary>
        /// Parameter index as the channel of an installed SMU.
        /// </summary>
        private int SmuChannel(string[] parameters, int index)
        {
            int channel = ParseInt(parameters, index, 1, units.Length);
            if (!smuChannels.Contains(channel)) { throw new ArgumentException("No SMU on channel " + channel + "."); }
            return channel;
        }

        private static double ParsePositive(string[] parameters, int index)
        {
            double value = ParseDouble(parameters, index);
            if (!(value > 0)) { throw new ArgumentException("Parameter " + (index + 1) + " out of range."); }
            return value;
        }

        private static double ParseDouble(string[] parameters, int index)
        {
            double value;
            if (index >= parameters.Length || !double.TryParse(parameters[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value) || !double.IsFinite(value))
            {
                throw new ArgumentException("Parameter " + (index + 1) + " out of range.");
            }
            return value;
        }

        /// <summary>
        /// What a channel forces: a voltage or a current, and the compliance of the other.
        /// </summary>
        private class Force
        {
            public bool Current;
            public double Source;
            public double Compliance;
        }
    }
}
