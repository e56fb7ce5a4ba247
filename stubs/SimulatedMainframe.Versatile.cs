// Stands in for the instrument: the program memory, which records the commands sent between ST
// and END into a program that DO runs later, and a measurement the instrument stops with an error.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        private Dictionary<int, List<string>> programs = new Dictionary<int, List<string>>();
        private List<string> recording;

        /// <summary>
        /// The error with which the instrument stops every measurement it starts, such as 227, before
        /// it sends any data; 0 runs them.
        /// </summary>
        public int MeasurementFault { get; set; }

        private void RegisterVersatile()
        {
            handlers["ST"] = p =>
            {
                int program = ParseInt(p, 0, 1, 2000);
                if (recording != null) { throw new ArgumentException("A program is being recorded."); }
                programs[program] = recording = new List<string>();
                return null;
            };
            handlers["END"] = p => { recording = null; return null; };
            handlers["DO"] = RunPrograms;
            Handler execute = handlers["XE"];
            handlers["XE"] = p =>
            {
                if (MeasurementFault == 0) { return execute(p); }
                PushError(MeasurementFault, "The measurement was stopped.");
                return null;
            };
        }

        /// <summary>
        /// While a program is recorded, every command but END and the queries goes into it.
        /// </summary>
        private bool Record(string mnemonic, string message)
        {
            if (recording == null || mnemonic == "END" || mnemonic.EndsWith("?")) { return false; }
            recording.Add(message);
            return true;
        }

        /// <summary>
        /// DO: the programs given, in order, each command as if it were sent then.
        /// </summary>
        private string RunPrograms(string[] parameters)
        {
            int[] numbers = new int[Math.Max(parameters.Length, 1)];
            for (int i = 0; i < numbers.Length; i++)
            {
                numbers[i] = ParseInt(parameters, i, 1, 2000);
                if (!programs.ContainsKey(numbers[i])) { throw new ArgumentException("Program " + numbers[i] + " is empty."); }
            }
            foreach (int number in numbers)
            {
                foreach (string message in programs[number].ToArray()) { Write(message); }
            }
            return null;
        }
    }
}
