// Stands in for the instrument: the device capacitance selector on the digital I/O port (its CMA
// control mode bit, the units on its inputs, its path and guard, its self-test), the CMU
// measuring through the path that is set, and the CMU's DC bias.
using System;
using System.Globalization;
using System.Numerics;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        /// <summary>
        /// The digital I/O port mode bit of CMA control.
        /// </summary>
        public const int CmaControlMode = 16;
        /// <summary>
        /// The error a failed self-test of the selector queues.
        /// </summary>
        public const int CmaDiagnosisFailed = 3100;

        private int[] cmaUnits = new int[3];
        private int[] cmaPath = new int[4];

        /// <summary>
        /// A device capacitance selector is on the port; without it CMA control does not take.
        /// </summary>
        public bool CmaConnected { get; set; } = true;
        /// <summary>
        /// The selector's self-test fails.
        /// </summary>
        public bool CmaFault { get; set; }
        /// <summary>
        /// The channel on the selector's MFCMU, HV SMU and gate SMU input; 0 for a free input.
        /// </summary>
        public int[] CmaUnits => (int[])cmaUnits.Clone();
        /// <summary>
        /// The path's cmhl, acgs and bias switch codes and the standard at its end: 0 the device,
        /// 1 the fixed open, 2 the fixed short. All 0 with every switch open.
        /// </summary>
        public int[] CmaPath => (int[])cmaPath.Clone();
        public int CmaGuard { get; private set; }
        /// <summary>
        /// The residuals of a path of length 1: series resistance (ohm) and inductance (H), and
        /// the stray capacitance (F) across its end.
        /// </summary>
        public double CmaPathResistance { get; set; } = 0.1;
        public double CmaPathInductance { get; set; } = 1e-7;
        public double CmaPathCapacitance { get; set; } = 5e-12;

        private void RegisterCma()
        {
            Handler setPortMode = handlers["ERMOD"];
            handlers["ERMOD"] = p => { setPortMode(p); if (!CmaConnected) { DigitalPortMode &= ~CmaControlMode; } return null; };
            handlers["ERCMAA"] = AssignCmaUnits;
            handlers["ERCMAA?"] = p => string.Join(",", cmaUnits);
            handlers["ERCMAIO"] = SetCmaPath;
            handlers["ERCMAIO?"] = p => string.Join(",", cmaPath);
            handlers["ERCMAGRD"] = p => { AssertCmaControl(); CmaGuard = ParseInt(p, 0, 0, 2); return null; };
            handlers["ERCMAGRD?"] = p => CmaGuard.ToString(CultureInfo.InvariantCulture);
            handlers["ERCMADIAG?"] = p => { AssertCmaControl(); return CmaFault ? CmaDiagnosisFailure() : "0"; };
            handlers["DCV"] = p => { CmuOf(p, 0); ParseBetween(p, 1, -25, 25); return null; };
        }

        /// <summary>
        /// ERCMAA cmu,hvsmu,gsmu assigns the inputs in CMA control, 0 for a free one; without
        /// channels it frees them.
        /// </summary>
        private string AssignCmaUnits(string[] parameters)
        {
            int[] assigned = new int[cmaUnits.Length];
            if (parameters.Length > 0)
            {
                AssertCmaControl();
                if ((assigned[0] = ParseInt(parameters, 0, 0, units.Length)) != 0) { CmuOf(parameters, 0); }
                for (int i = 1; i < assigned.Length; i++) { assigned[i] = parameters.Length > i && parameters[i] == "0" ? 0 : SmuChannel(parameters, i); }
            }
            cmaUnits = assigned;
            return null;
        }

        /// <summary>
        /// ERCMAIO cmhl,acgs,bias,corr sets the path in CMA control; without parameters it opens
        /// every switch.
        /// </summary>
        private string SetCmaPath(string[] parameters)
        {
            if (parameters.Length == 0)
            {
                cmaPath = new int[4];
                return null;
            }
            AssertCmaControl();
            cmaPath = new[] { ParseInt(parameters, 0, 0, 6), ParseInt(parameters, 1, 0, 909), ParseInt(parameters, 2, 0, 12), ParseInt(parameters, 3, 0, 2) };
            return null;
        }

        private string CmaDiagnosisFailure()
        {
            PushError(CmaDiagnosisFailed, "Device capacitance selector self-test failed.");
            return "1";
        }

        private void AssertCmaControl()
        {
            if ((DigitalPortMode & CmaControlMode) == 0) { throw new ArgumentException("The digital I/O port is not in CMA control."); }
        }

        /// <summary>
        /// What the CMU measures through the selector's path, null while none is set: the path's
        /// series residual, then its stray capacitance across the standard or the device at its
        /// end. A plain model: the path's length, and so its residuals, grows with its codes.
        /// </summary>
        private Complex? MeasureThroughCma(double frequency)
        {
            if ((DigitalPortMode & CmaControlMode) == 0 || cmaPath[0] == 0) { return null; }
            double omega = 2 * Math.PI * frequency;
            double length = 1 + (cmaPath[0] + cmaPath[1] / 100 + cmaPath[2] + CmaGuard) / 10.0;
            Complex series = length * new Complex(CmaPathResistance, omega * CmaPathInductance);
            if (cmaPath[3] == 2) { return series; }
            Complex admittance = new Complex(0, omega * CmaPathCapacitance * length);
            if (cmaPath[3] == 0) { admittance += new Complex(CmuConductance, omega * CmuCapacitance); }
            return series + 1 / admittance;
        }
    }
}
