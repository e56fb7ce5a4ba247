/*
 * Tests calibration runs on a simulated mainframe. Each test class builds its own simulated
 * mainframe and a SetupContext over a ControlUnitIO on it. It drives Calibration to its end
 * through the SelfTestRuns helpers, then checks per-item results, slot masking and the mainframe's
 * state. The first class covers one-shot runs, a failing slot and abort; the second covers
 * RegularCalibration, whose timer starts runs on the same Calibration.
 */
using System;
using System.Diagnostics;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;

public class CalibrationTests
{
    /// <summary>
    /// xUnit creates a new class instance for every test, so each test starts from its own
    /// simulated mainframe.
    /// </summary>
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;

    public CalibrationTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    /// <summary>
    /// Finds the item by a linear search over Target.Name. It throws ArgumentException carrying the
    /// name when nothing matches, so a misspelled target fails the test at once.
    /// </summary>
    private static ICalibrationItem Item(Calibration calibration, string target)
    {
        for (int i = 0; i < calibration.Count; i++)
        {
            if (calibration[i].Target.Name == target) { return calibration[i]; }
        }
        throw new ArgumentException(target);
    }

    [Fact]
    public void FailedSlotIsMaskedWithNotesAndLoadedByTheNextCalibration()
    {
        // Slot 3 is made to fail before anything runs, and the zero-cancel offset for SMU3 is
        // measured first so the test can later check that it is no longer applied.
        mainframe.FailingSlots.Add(3);
        var zeroCancel = new SmuZeroCancel(context);
        ISmuZeroCancelItem offset = SelfTestRuns.MeasureZeroCancel(zeroCancel, "SMU3");
        var calibration = new Calibration(context);
        calibration.Associate(zeroCancel);
        // Nothing calibrated yet: the last results pass every slot.
        Assert.Equal("PASS", Item(calibration, "SMU3").Result.Name);

        SelfTestRuns.RunToEnd(calibration.Calibrate, () => calibration.Calibrating, calibration.StateChanged);
        calibration.ThrowRuntimeException();

        ICalibrationItem failed = Item(calibration, "SMU3");
        Assert.Equal("FAIL", failed.Result.Name);
        Assert.Contains("Slot 3 failed the calibration.", failed.Notes);
        // A failed slot is expected to be masked in the context, and its earlier zero-cancel
        // offset to be left unapplied.
        Assert.True(SelfTestRuns.Masked(context, "SMU3"));
        Assert.False(offset.Applied);
        // The AS-HRSMU is calibrated without its extension, which takes the extended mode.
        Assert.True(Item(calibration, "SMU1").Extendable);
        Assert.Equal("PASS", Item(calibration, "SMU1").Result.Name);
        Assert.False(mainframe.ExtendedCommandMode);
        for (int i = 0; i < calibration.Count; i++)
        {
            if (calibration[i] != failed) { Assert.Equal("PASS", calibration[i].Result.Name); }
        }

        // Turning on extended SMU calibration marks the extendable SMU1 as extended but leaves
        // CMU8 unchanged.
        calibration.SmuCalibrationExtended = true;
        Assert.True(Item(calibration, "SMU1").Extended);
        Assert.False(Item(calibration, "CMU8").Extended);

        // A new context starts from the last calibration results, not the self-test's.
        var other = new SetupContext(new ControlUnitIO(mainframe));
        var next = new Calibration(other);
        Assert.Equal("FAIL", Item(next, "SMU3").Result.Name);
        Assert.True(SelfTestRuns.Masked(other, "SMU3"));
    }

    [Fact]
    public void AbortStopsTheRunningCalibration()
    {
        mainframe.SelfTestDuration = TimeSpan.FromSeconds(20);
        var calibration = new Calibration(context);
        Stopwatch watch = Stopwatch.StartNew();
        // Calibrate returns true when it starts a run, and false when called again while the
        // 20-second self-test is still running.
        Assert.True(calibration.Calibrate());
        SelfTestRuns.WaitUntil(() => mainframe.SelfTestRunning);

        Assert.False(calibration.Calibrate());
        calibration.Abort();
        SelfTestRuns.WaitForEnd(() => calibration.Calibrating, calibration.StateChanged);

        // Abort must end the run well before the 20-second self-test would. Every result is left
        // at the not-run marker, and no runtime exception is reported.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        Assert.False(mainframe.SelfTestRunning);
        for (int i = 0; i < calibration.Count; i++) { Assert.Equal("----", calibration[i].Result.Name); }
        calibration.ThrowRuntimeException();
    }
}

public class RegularCalibrationTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;

    public RegularCalibrationTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    [Fact]
    public void TimerStartsACalibrationEveryPeriodUnlessSuspended()
    {
        mainframe.FailingSlots.Add(3);
        var calibration = new Calibration(context);
        RegularCalibration automation = calibration.Automation;
        automation.Period = TimeSpan.FromMilliseconds(200);

        // Suspend and Resume return true only when the state changes, so each second call returns
        // false. While suspended, an enabled 200 ms timer raises no alarm within 500 ms.
        Assert.True(automation.Suspend());
        Assert.False(automation.Suspend());
        automation.Enabled = true;
        Assert.False(automation.Alarmed.WaitOne(500));
        Assert.True(automation.Resume());
        Assert.False(automation.Resume());
        Assert.True(automation.Alarmed.WaitOne(5000));
        // After disabling the timer, the test waits for the run the alarm started. That run passes
        // its first item and masks the failing slot 3, and no further alarm follows.
        automation.Enabled = false;
        SelfTestRuns.WaitForEnd(() => calibration.Calibrating, calibration.StateChanged);

        Assert.Equal("PASS", calibration[0].Result.Name);
        Assert.True(SelfTestRuns.Masked(context, "SMU3"));
        Assert.False(automation.Alarmed.WaitOne(500));
    }

    [Fact]
    public void AbortStopsARegularRunBetweenItems()
    {
        mainframe.SelfTestDuration = TimeSpan.FromMilliseconds(300);
        var calibration = new Calibration(context);
        // With a 300 ms self-test and a 50 ms period, the timer is disabled as soon as the first
        // item is running, so Abort lands in the middle of that item.
        calibration.Automation.Period = TimeSpan.FromMilliseconds(50);
        calibration.Automation.Enabled = true;
        SelfTestRuns.WaitUntil(() => mainframe.SelfTestRunning);
        calibration.Automation.Enabled = false;

        calibration.Abort();
        SelfTestRuns.WaitForEnd(() => calibration.Calibrating, calibration.StateChanged);

        // The running item ends with its reply; no later item runs.
        Assert.Equal("PASS", calibration[0].Result.Name);
        Assert.Equal("----", calibration[1].Result.Name);
        calibration.ThrowRuntimeException();
    }
}
