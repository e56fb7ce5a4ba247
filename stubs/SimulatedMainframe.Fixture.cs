// Stands in for the instrument: the power fixture on the digital I/O port (its unit inputs, the
// UHCU self-test and self-calibration, the path diagnoses and the thermometer) and the gate-charge
// adapter (its inputs, path, reference measurement and correction data).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        /// <summary>
        /// The mainframe model and units of a power fixture mainframe: four fixture SMUs, a UHCU,
        /// an HCSMU, an HVSMU and an MPSMU.
        /// </summary>
        public const string FixtureModel = "B1506A";
        public static readonly string[] FixtureUnits =
        {
            "PFSMU", "PFSMU", "PFSMU", "PFSMU", "UHCU", "HCSMU", "HVSMU", "MPSMU",
        };

        /// <summary>
        /// The digital I/O port mode bit of power fixture control.
        /// </summary>
        public const int PowerFixtureControlMode = 2;

        public const int PowerFixtureNotFound = 3070;
        public const int UhcuSelfTestFailed = 3071;
        public const int PowerFixtureEepromCrcError = 3072;
        public const int UhcuSelfCalibrationFailed = 3073;
        public const int PowerFixtureDiagnosisFailed = 3074;

        private Dictionary<string, int[]> fixtureInputs = new Dictionary<string, int[]>();
        private int[] adapterInputs = new int[4];
        private int adapterPath;
        private double[][] adapterCorrection = { new double[3], new double[2] };

        /// <summary>
        /// The fixture is cabled to the port; without it its control mode does not take.
        /// </summary>
        public bool PowerFixtureConnected { get; set; } = true;
        /// <summary>
        /// The fixture's EEPROM fails its CRC check when the fixture is taken into control.
        /// </summary>
        public bool PowerFixtureEepromCorrupt { get; set; }
        /// <summary>
        /// The UHCU fails its self-test and self-calibration.
        /// </summary>
        public bool UhcuFault { get; set; }
        /// <summary>
        /// The fixture diagnoses that fail, numbered 1 to 7.
        /// </summary>
        public HashSet<int> PowerFixtureFaults { get; } = new HashSet<int>();
        /// <summary>
        /// The temperature at each thermometer channel, in degrees Celsius.
        /// </summary>
        public double[] Temperatures { get; } = { 25.0, 25.0 };
        /// <summary>
        /// The true values of the adapter's resistance references, in ohms, and its capacitance
        /// references, in farads.
        /// </summary>
        public double[] AdapterResistances { get; } = { 10.2, 99.1, 1003.0 };
        public double[] AdapterCapacitances { get; } = { 1.03e-9, 9.8e-9 };
        /// <summary>
        /// The adapter's own path resistance and stray capacitance, which add to every reference
        /// it measures.
        /// </summary>
        public double AdapterPathResistance { get; set; } = 0.05;
        public double AdapterStrayCapacitance { get; set; } = 5e-12;
        /// <summary>
        /// The gate SMU, HVSMU, UHCU or HCSMU and current load control channels on the adapter.
        /// </summary>
        public int[] AdapterInputs => (int[])adapterInputs.Clone();
        /// <summary>
        /// The adapter's path: 0 the device under test, 1 the resistance, 2 the capacitance
        /// references.
        /// </summary>
        public int AdapterPath => adapterPath;

        /// <summary>
        /// The channels a fixture input command such as "ERPFDA" last assigned; empty once
        /// released.
        /// </summary>
        public int[] FixtureInputs(string mnemonic) => fixtureInputs.TryGetValue(mnemonic, out int[] inputs) ? (int[])inputs.Clone() : new int[0];

        /// <summary>
        /// The correction the adapter applies for its resistance (1) or capacitance (2) references.
        /// </summary>
        public double[] AdapterCorrection(int reference) => (double[])adapterCorrection[reference - 1].Clone();

        /// <summary>
        /// Wraps the ERMOD of the expander area, so RegisterExpander must run first.
        /// </summary>
        private void RegisterFixture()
        {
            Handler setPortMode = handlers["ERMOD"];
            handlers["ERMOD"] = p =>
            {
                int mode = ParseInt(p, 0, 1, 31);
                if (ParseInt(p, 1, 0, 1) == 1)
                {
                    mode = Attach(mode, PowerFixtureControlMode, PowerFixtureConnected, PowerFixtureNotFound, "power fixture");
                    if ((mode & PowerFixtureControlMode) != 0 && PowerFixtureEepromCorrupt) { PushError(PowerFixtureEepromCrcError, "Power fixture EEPROM CRC error."); }
                }
                else if ((mode & PowerFixtureControlMode) != 0)
                {
                    // The fixture leaving control releases its inputs.
                    fixtureInputs.Clear();
                }
                return mode == 0 ? null : setPortMode(new[] { mode.ToString(CultureInfo.InvariantCulture), p[1] });
            };
            foreach (string mnemonic in new[] { "ERPFUHCA", "ERPFHCA", "ERPFDA", "ERPFGA" })
            {
                handlers[mnemonic] = p => AssignFixtureInputs(mnemonic, p);
            }
            handlers["ERPFUHCTST?"] = p => { AssertUhcu(); return Result(UhcuFault, UhcuSelfTestFailed, "UHCU self-test failed."); };
            handlers["ERPFUHCCAL?"] = p => { AssertUhcu(); return Result(UhcuFault, UhcuSelfCalibrationFailed, "UHCU self-calibration failed."); };
            handlers["ERPFDIAG?"] = p =>
            {
                AssertMode(PowerFixtureControlMode, "power fixture");
                int item = ParseInt(p, 0, 1, 7);
                return Result(PowerFixtureFaults.Contains(item), PowerFixtureDiagnosisFailed, "Power fixture diagnosis " + item + " failed.");
            };
            handlers["ERPFTEMP?"] = p =>
            {
                AssertMode(PowerFixtureControlMode, "power fixture");
                return Temperatures[ParseInt(p, 0, 1, 2) - 1].ToString("E3", CultureInfo.InvariantCulture);
            };
            handlers["ERGCA"] = p =>
            {
                adapterInputs = new[] { SmuChannel(p, 0), SmuChannel(p, 1), UnitChannel(p, 2), SmuChannel(p, 3) };
                return null;
            };
            handlers["ERGCP"] = p =>
            {
                if (adapterInputs[0] == 0) { throw new ArgumentException("The gate-charge adapter has no inputs assigned."); }
                adapterPath = ParseInt(p, 0, 0, 2);
                return null;
            };
            handlers["ERGCM?"] = p =>
            {
                if (adapterPath == 0) { throw new ArgumentException("The gate-charge adapter is not on a reference."); }
                double[] references = adapterPath == 1 ? AdapterResistances : AdapterCapacitances;
                double parasitic = adapterPath == 1 ? AdapterPathResistance : AdapterStrayCapacitance;
                return (references[ParseInt(p, 0, 0, references.Length - 1)] + parasitic).ToString("R", CultureInfo.InvariantCulture);
            };
            handlers["ERGCC"] = p =>
            {
                double[] correction = adapterCorrection[ParseInt(p, 0, 1, 2) - 1];
                correction[ParseInt(p, 1, 0, correction.Length - 1)] = ParsePositive(p, 2);
                return null;
            };
        }

        /// <summary>
        /// Each channel must be 0 for a free input or that of an installed unit; without channels
        /// the inputs are released.
        /// </summary>
        private string AssignFixtureInputs(string mnemonic, string[] parameters)
        {
            AssertMode(PowerFixtureControlMode, "power fixture");
            int[] inputs = new int[parameters.Length];
            for (int i = 0; i < inputs.Length; i++) { inputs[i] = parameters[i] == "0" ? 0 : UnitChannel(parameters, i); }
            if (inputs.Length == 0) { fixtureInputs.Remove(mnemonic); }
            else { fixtureInputs[mnemonic] = inputs; }
            return null;
        }

        private void AssertUhcu()
        {
            AssertMode(PowerFixtureControlMode, "power fixture");
            if (!Array.Exists(units, unit => unit != null && unit.StartsWith("UHCU"))) { throw new ArgumentException("No UHCU installed."); }
        }
    }
}
