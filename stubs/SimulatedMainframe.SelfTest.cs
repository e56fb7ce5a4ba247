// Stands in for the instrument: the self-test, self-calibration and recovery of the slots.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Stubs
{
    public partial class SimulatedMainframe
    {
        public const int SelfTestFailed = 760;
        public const int CalibrationFailed = 761;

        private const int MainFrameSlot = 11;

        private int lastTestFailures;
        private int lastCalibrationFailures;
        private Action running;
        private Timer runTimer;

        /// <summary>
        /// The module slots (1 to 10) whose unit fails its self-test and calibration.
        /// </summary>
        public HashSet<int> FailingSlots { get; } = new HashSet<int>();
        /// <summary>
        /// The mainframe's ground unit and ADC fail their self-test and calibration.
        /// </summary>
        public bool FailingMainframe { get; set; }
        /// <summary>
        /// How long a self-test or calibration runs before its reply comes; AB stops it first.
        /// </summary>
        public TimeSpan SelfTestDuration { get; set; }
        public bool SelfTestRunning => running != null;

        private void RegisterSelfTest()
        {
            handlers["*TST?"] = p => Run(p, 1, false);
            handlers["*CAL?"] = p =>
            {
                if (OptionalSwitch(p, 1) == 0 && !extended) { throw new ArgumentException("Extension off needs the extended command mode."); }
                return Run(p, 2, true);
            };
            handlers["RCV"] = p => { lastTestFailures &= ~SlotBit(ParseSlot(p, 1)); return null; };
        }

        /// <summary>
        /// Tests or calibrates the slot of parameter 1 (0 all, 11 the mainframe) and answers the
        /// failed slots as the bit sum of 2^(slot-1), pushing an error for each. With execution
        /// off, answers the last results at once.
        /// </summary>
        private string Run(string[] parameters, int executionIndex, bool calibration)
        {
            int slot = ParseSlot(parameters, 0);
            if (OptionalSwitch(parameters, executionIndex) == 0)
            {
                return (calibration ? lastCalibrationFailures : lastTestFailures).ToString(CultureInfo.InvariantCulture);
            }
            int tested = slot == 0 ? InstalledBits() : SlotBit(slot);
            int failed = tested & FailingBits();
            Action finish = () =>
            {
                if (calibration) { lastCalibrationFailures = lastCalibrationFailures & ~tested | failed; }
                else { lastTestFailures = lastTestFailures & ~tested | failed; }
                for (int s = 1; s <= MainFrameSlot; s++)
                {
                    if ((failed & SlotBit(s)) == 0) { continue; }
                    string what = s == MainFrameSlot ? "Mainframe" : "Slot " + s;
                    PushError(calibration ? CalibrationFailed : SelfTestFailed, what + (calibration ? " failed the calibration." : " failed the self-test."));
                }
                Reply(failed.ToString(CultureInfo.InvariantCulture));
            };
            if (SelfTestDuration <= TimeSpan.Zero)
            {
                finish();
                return null;
            }
            running = finish;
            runTimer = new Timer(state =>
            {
                lock (sync)
                {
                    if ((object)running != state) { return; }
                    running = null;
                    finish();
                }
            }, finish, SelfTestDuration, Timeout.InfiniteTimeSpan);
            return null;
        }

        /// <summary>
        /// A run stopped by AB answers nothing and leaves the last results as they were.
        /// </summary>
        private void AbortSelfTest()
        {
            running = null;
        }

        private int ParseSlot(string[] parameters, int min)
        {
            int slot = ParseInt(parameters, 0, min, MainFrameSlot);
            if (slot > 0 && slot < MainFrameSlot) { UnitChannel(parameters, 0); }
            return slot;
        }

        /// <summary>
        /// A 0/1 parameter; -1 when it is left out.
        /// </summary>
        private static int OptionalSwitch(string[] parameters, int index)
        {
            return index < parameters.Length && parameters[index] != "" ? ParseInt(parameters, index, 0, 1) : -1;
        }

        private int InstalledBits()
        {
            int bits = SlotBit(MainFrameSlot);
            for (int i = 0; i < units.Length; i++)
            {
                if (units[i] != null) { bits |= SlotBit(i + 1); }
            }
            return bits;
        }

        private int FailingBits()
        {
            int bits = FailingMainframe ? SlotBit(MainFrameSlot) : 0;
            foreach (int slot in FailingSlots) { bits |= SlotBit(slot); }
            return bits;
        }

        private static int SlotBit(int slot) => 1 << (slot - 1);
    }
}
