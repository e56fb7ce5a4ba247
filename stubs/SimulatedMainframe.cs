// Stands in for the instrument (a device that is not here): it parses the program messages the
// library sends, keeps the state they set and answers every query from that state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Stubs
{
    /// <summary>
    /// A simulated mainframe on the other end of the communicator. A command it does not know, or
    /// a parameter out of range, goes into its error queue.
    /// </summary>
    public partial class SimulatedMainframe : ICommunicator
    {
        public const int UndefinedCommand = 100;
        public const int ParameterOutOfRange = 120;

        public const int StatusError = 0x20;
        public const int StatusInterlockOpen = 0x80;

        /// <summary>
        /// One unit kind a slot; null is an empty slot.
        /// </summary>
        public static readonly string[] DefaultUnits =
        {
            "ASHRSMU", "HRSMU", "MPSMU", "HPSMU", "HCSMU", "HCSMU", "HVSMU", "MFCMU", "SPGU", "HVCU",
        };

        private delegate string Handler(string[] parameters);

        private object sync = new object();
        private Dictionary<string, Handler> handlers = new Dictionary<string, Handler>();
        private List<byte> output = new List<byte>();
        // The replies to queries come apart from the measurement data, which the data buffer
        // holds until they are read.
        private List<string> replies = new List<string>();
        private Queue<string> held = new Queue<string>();
        private Queue<KeyValuePair<int, string>> errors = new Queue<KeyValuePair<int, string>>();
        private string model;
        private string[] units;
        private bool extended;

        public SimulatedMainframe() : this("Mainframe", DefaultUnits)
        {
        }

        /// <param name="model">The mainframe model the identity query reports.</param>
        /// <param name="units">The unit model in each module slot, slot 1 first; null for empty.</param>
        public SimulatedMainframe(string model, params string[] units)
        {
            this.model = model;
            this.units = units;
            Online = true;
            handlers["*IDN?"] = p => "Simulated," + this.model + ",0,1.0";
            handlers["UNT?"] = QueryUnits;
            handlers["ERR?"] = QueryError;
            handlers["*OPC?"] = p => "1";
            handlers["AB"] = p => Abort();
            handlers["BC"] = p => { output.Clear(); replies.Clear(); return null; };
            handlers["EXT"] = p => { extended = ParseInt(p, 0, 0, 1) == 1; return null; };
            RegisterDiagnosis();
            RegisterSmu();
            RegisterCmu();
            RegisterSelector();
            RegisterSelfTest();
            RegisterExpander();
            RegisterSweep();
            RegisterCma();
            RegisterFixture();
            RegisterCvSweep();
            RegisterListSweep();
            RegisterSampling();
            RegisterVersatile();
        }

        /// <summary>
        /// False takes the instrument off the bus.
        /// </summary>
        public bool Online { get; set; }
        /// <summary>
        /// The interlock circuit is open.
        /// </summary>
        public bool InterlockOpen { get; set; }
        public bool ExtendedCommandMode => extended;

        /// <summary>
        /// True while a sampling sends its samples or a sweep's data wait for the sweep time.
        /// </summary>
        private bool Measuring => samples != null || heldData != null;

        /// <summary>
        /// Runs the message, or holds it while a measurement runs until that ends; an abort runs
        /// at once.
        /// </summary>
        public void Write(string message)
        {
            lock (sync)
            {
                if (!Online) { throw new InvalidOperationException("Offline."); }
                if (Measuring && message != "AB")
                {
                    held.Enqueue(message);
                    return;
                }
                Run(message);
                RunHeld();
            }
        }

        /// <summary>
        /// Runs the messages held behind a measurement that has ended, up to one that starts
        /// another.
        /// </summary>
        private void RunHeld()
        {
            while (held.Count > 0 && !Measuring) { Run(held.Dequeue()); }
        }

        private void Run(string message)
        {
            int space = message.IndexOf(' ');
            string mnemonic = space < 0 ? message : message.Substring(0, space);
            string[] parameters = space < 0 ? new string[0] : message.Substring(space + 1).Split(',');
            if (Record(mnemonic, message)) { return; }
            Handler handler;
            if (!handlers.TryGetValue(mnemonic, out handler))
            {
                PushError(UndefinedCommand, "Undefined command: " + mnemonic);
                return;
            }
            string reply;
            try
            {
                reply = handler(parameters);
            }
            catch (ArgumentException e)
            {
                PushError(ParameterOutOfRange, e.Message);
                return;
            }
            if (reply != null) { Reply(reply); }
        }

        public string ReadLine(int timeout)
        {
            lock (sync)
            {
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (replies.Count == 0) { WaitForOutput(deadline); }
                string line = replies[0];
                replies.RemoveAt(0);
                return line;
            }
        }

        public byte[] ReadBytes(int count, int timeout)
        {
            lock (sync)
            {
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (output.Count < count) { WaitForOutput(deadline); }
                byte[] bytes = output.GetRange(0, count).ToArray();
                output.RemoveRange(0, count);
                return bytes;
            }
        }

        public int ReadStatusByte()
        {
            lock (sync)
            {
                return (errors.Count > 0 ? StatusError : 0) | (InterlockOpen ? StatusInterlockOpen : 0);
            }
        }

        /// <summary>
        /// Puts an error into the error queue, as a refused command does.
        /// </summary>
        public void PushError(int code, string message)
        {
            lock (sync) { errors.Enqueue(new KeyValuePair<int, string>(code, message)); }
        }

        private void Reply(string line)
        {
            replies.Add(line);
            Monitor.PulseAll(sync);
        }

        private void WaitForOutput(DateTime deadline)
        {
            TimeSpan left = deadline - DateTime.UtcNow;
            if (left <= TimeSpan.Zero || !Monitor.Wait(sync, left))
            {
                throw new TimeoutException("No reply from the simulated mainframe.");
            }
        }

        private string QueryUnits(string[] parameters)
        {
            string[] slots = new string[units.Length];
            for (int i = 0; i < units.Length; i++)
            {
                slots[i] = units[i] == null ? "0,0" : units[i] + ",1";
            }
            return string.Join(";", slots);
        }

        private string QueryError(string[] parameters)
        {
            if (errors.Count == 0) { return "0,\"No error\""; }
            KeyValuePair<int, string> error = errors.Dequeue();
            return error.Key + ",\"" + error.Value + "\"";
        }

        /// <summary>
        /// Stops what runs and sends the replies that waited for the abort.
        /// </summary>
        private string Abort()
        {
            AbortDiagnosis();
            AbortCmu();
            AbortSelfTest();
            AbortSweep();
            return null;
        }

        /// <summary>
        /// Parameter index as an integer from min to max; out of range or missing throws
        /// ArgumentException, which becomes a parameter error.
        /// </summary>
        private static int ParseInt(string[] parameters, int index, int min, int max)
        {
            int value;
            if (index >= parameters.Length || !int.TryParse(parameters[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value < min || value > max)
            {
                throw new ArgumentException("Parameter " + (index + 1) + " out of range.");
            }
            return value;
        }
    }
}
