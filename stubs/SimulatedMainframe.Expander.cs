// Stands in for the instrument: the high-voltage current expander (HVCE) and the
// ultra-high-voltage expander (UHVE) on the digital I/O port, their input assignments, the
// HVCE's output path, the HVCU self-test and the UHVE diagnoses.
using System;
using System.Globalization;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        /// <summary>
        /// The digital I/O port mode bits of HVCE and UHVE control.
        /// </summary>
        public const int HvceControlMode = 4;
        public const int UhveControlMode = 8;

        public const int HvceNotFound = 3050;
        public const int HvcuSelfTestFailed = 3051;
        public const int UhveNotFound = 3060;
        public const int UhveDiagnosisFailed = 3061;

        private int[] hvceInputs = new int[2];
        private int hvcePath;
        private int[] uhveInputs = new int[2];

        /// <summary>
        /// The expanders are cabled to the port; without one its control mode does not take.
        /// </summary>
        public bool HvceConnected { get; set; } = true;
        public bool UhveConnected { get; set; } = true;
        /// <summary>
        /// The HVCU fails its self-test.
        /// </summary>
        public bool HvcuFault { get; set; }
        /// <summary>
        /// The UHVE fails every diagnosis.
        /// </summary>
        public bool UhveFault { get; set; }
        /// <summary>
        /// The HVCU and HVSMU channels on the HVCE's inputs; 0 for a free input.
        /// </summary>
        public int[] HvceInputs => (int[])hvceInputs.Clone();
        /// <summary>
        /// The HVCE's output path: 0 open, 1 the HVSMU input, 2 the HVCU input.
        /// </summary>
        public int HvcePath => hvcePath;
        /// <summary>
        /// The SMU channels that drive the UHVE's voltage and measure its current; 0 for none.
        /// </summary>
        public int[] UhveInputs => (int[])uhveInputs.Clone();

        /// <summary>
        /// Wraps the ERMOD of the selector area, so RegisterSelector must run first.
        /// </summary>
        private void RegisterExpander()
        {
            Handler setPortMode = handlers["ERMOD"];
            handlers["ERMOD"] = p =>
            {
                int mode = ParseInt(p, 0, 1, 31);
                if (ParseInt(p, 1, 0, 1) == 1)
                {
                    mode = Attach(mode, HvceControlMode, HvceConnected, HvceNotFound, "HVCE");
                    mode = Attach(mode, UhveControlMode, UhveConnected, UhveNotFound, "UHVE");
                }
                else
                {
                    // An expander leaving control releases its inputs.
                    if ((mode & HvceControlMode) != 0) { hvceInputs = new int[2]; hvcePath = 0; }
                    if ((mode & UhveControlMode) != 0) { uhveInputs = new int[2]; }
                }
                return mode == 0 ? null : setPortMode(new[] { mode.ToString(CultureInfo.InvariantCulture), p[1] });
            };
            handlers["ERHVCA"] = p =>
            {
                AssertMode(HvceControlMode, "HVCE");
                hvceInputs = new[] { UnitChannel(p, 0, "HVCU"), UnitChannel(p, 1, "HVSMU") };
                return null;
            };
            handlers["ERHVCR"] = p => { AssertMode(HvceControlMode, "HVCE"); hvcePath = ParseInt(p, 0, 0, 2); return null; };
            handlers["ERHVCTST?"] = p => { AssertMode(HvceControlMode, "HVCE"); return Result(HvcuFault, HvcuSelfTestFailed, "HVCU self-test failed."); };
            handlers["ERUHVA"] = p =>
            {
                AssertMode(UhveControlMode, "UHVE");
                uhveInputs = new[] { SmuChannel(p, 0), SmuChannel(p, 1) };
                return null;
            };
            handlers["ERUHVDIAG?"] = DiagnoseUhve;
        }

        /// <summary>
        /// ERUHVDIAG? item[,hv,interlock]: item 1 the DC source, which takes whether high voltage is
        /// enabled and the interlock closed, 2 to 4 the output monitors. The SMUs must be assigned.
        /// </summary>
        private string DiagnoseUhve(string[] parameters)
        {
            AssertMode(UhveControlMode, "UHVE");
            int item = ParseInt(parameters, 0, 1, 4);
            if (item == 1) { ParseInt(parameters, 1, 0, 1); ParseInt(parameters, 2, 0, 1); }
            else if (parameters.Length > 1) { throw new ArgumentException("Too many parameters."); }
            if (uhveInputs[0] == 0) { throw new ArgumentException("No SMUs assigned to the UHVE."); }
            return Result(UhveFault, UhveDiagnosisFailed, "UHVE diagnosis " + item + " failed.");
        }

        /// <summary>
        /// The mode without the bit of an expander that is not cabled, whose absence goes into the
        /// error queue.
        /// </summary>
        private int Attach(int mode, int bit, bool connected, int error, string name)
        {
            if ((mode & bit) == 0 || connected) { return mode; }
            PushError(error, "No " + name + " on the digital I/O port.");
            return mode & ~bit;
        }

        private void AssertMode(int bit, string name)
        {
            if ((DigitalPortMode & bit) == 0) { throw new ArgumentException("The digital I/O port is not in " + name + " control."); }
        }

        private int UnitChannel(string[] parameters, int index, string model)
        {
            int channel = UnitChannel(parameters, index);
            if (units[channel - 1] != model) { throw new ArgumentException("No " + model + " on channel " + channel + "."); }
            return channel;
        }

        /// <summary>
        /// A failure answers 1 and goes into the error queue; a pass answers 0.
        /// </summary>
        private string Result(bool fault, int error, string message)
        {
            if (!fault) { return "0"; }
            PushError(error, message);
            return "1";
        }
    }
}
