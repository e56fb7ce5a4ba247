// Stands in for the instrument: the modes of the digital I/O port, the N1258A selector cabled to
// it and to the SMU outputs (its input assignment and status LED), the SMU/AUX selector paths and
// the atto sense units on the SMUs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        /// <summary>
        /// The digital I/O port mode bit of N1258A selector control.
        /// </summary>
        public const int SelectorControlMode = 1;

        private int[] selectorInputs = new int[3];
        private int[] selectorPaths = new int[2];
        private Dictionary<int, int> asuPaths = new Dictionary<int, int>();

        /// <summary>
        /// The digital I/O port mode bits ERMOD? answers.
        /// </summary>
        public int DigitalPortMode { get; set; }
        /// <summary>
        /// An N1258A selector is on the port; without it selector control does not take.
        /// </summary>
        public bool SelectorConnected { get; set; } = true;
        public bool SelectorLed { get; private set; }
        /// <summary>
        /// The SMU channel on the selector's HV SMU, HC SMU and SMU input; 0 for a free input.
        /// </summary>
        public int[] SelectorInputs => (int[])selectorInputs.Clone();
        /// <summary>
        /// The path of each SMU/AUX selector channel: 0 open, 1 SMU, 2 AUX.
        /// </summary>
        public int[] SelectorPaths => (int[])selectorPaths.Clone();
        /// <summary>
        /// The serial of the atto sense unit on the SMU of each slot that has one.
        /// </summary>
        public Dictionary<int, string> AsuSerials { get; } = new Dictionary<int, string>();

        /// <summary>
        /// The path of the atto sense unit on the channel: 0 the SMU, 1 AUX.
        /// </summary>
        public int AsuPath(int channel) => asuPaths.TryGetValue(channel, out int path) ? path : 0;

        private void RegisterSelector()
        {
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] == "ASHRSMU") { AsuSerials[i + 1] = "SN" + (i + 1).ToString("D6", CultureInfo.InvariantCulture); }
            }
            handlers["ERMOD"] = SetPortMode;
            handlers["ERMOD?"] = p => DigitalPortMode.ToString(CultureInfo.InvariantCulture);
            handlers["ERHPA"] = AssignSelectorInputs;
            handlers["ERHPL"] = p => { AssertSelectorControl(); SelectorLed = ParseInt(p, 0, 0, 1) == 1; return null; };
            handlers["ERSSP"] = p => { selectorPaths[ParseInt(p, 0, 1, selectorPaths.Length) - 1] = ParseInt(p, 1, 0, 2); return null; };
            handlers["SAP"] = SetAsuPath;
            handlers["XXRDSERIAL?"] = ReadAsuSerial;
        }

        /// <summary>
        /// ERMOD mode,option turns the mode bits on (1) or off (0).
        /// </summary>
        private string SetPortMode(string[] parameters)
        {
            int mode = ParseInt(parameters, 0, 1, 31);
            if (ParseInt(parameters, 1, 0, 1) == 0) { DigitalPortMode &= ~mode; }
            else { DigitalPortMode |= SelectorConnected ? mode : mode & ~SelectorControlMode; }
            return null;
        }

        /// <summary>
        /// ERHPA hvsmu,hcsmu,smu assigns the inputs in selector control; without channels it frees them.
        /// </summary>
        private string AssignSelectorInputs(string[] parameters)
        {
            int[] inputs = new int[selectorInputs.Length];
            if (parameters.Length > 0)
            {
                AssertSelectorControl();
                for (int i = 0; i < inputs.Length; i++) { inputs[i] = parameters.Length > i && parameters[i] == "0" ? 0 : SmuChannel(parameters, i); }
            }
            selectorInputs = inputs;
            return null;
        }

        private void AssertSelectorControl()
        {
            if ((DigitalPortMode & SelectorControlMode) == 0) { throw new ArgumentException("The digital I/O port is not in selector control."); }
        }

        private string SetAsuPath(string[] parameters)
        {
            int channel = SmuChannel(parameters, 0);
            if (!AsuSerials.ContainsKey(channel)) { throw new ArgumentException("No atto sense unit on channel " + channel + "."); }
            asuPaths[channel] = ParseInt(parameters, 1, 0, 1);
            return null;
        }

        /// <summary>
        /// A service command: undefined outside extended command mode. The reply is the serial of
        /// the slot's atto sense unit, empty when it has none.
        /// </summary>
        private string ReadAsuSerial(string[] parameters)
        {
            if (!extended)
            {
                PushError(UndefinedCommand, "Undefined command: XXRDSERIAL?");
                return null;
            }
            ParseInt(parameters, 0, 0, 1);
            return AsuSerials.TryGetValue(UnitChannel(parameters, 1), out string serial) ? serial : "";
        }
    }
}
