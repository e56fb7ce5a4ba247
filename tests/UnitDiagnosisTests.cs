/*
 * Tests UnitDiagnosis self-test runs on the simulated mainframe, along with SelfTestRuns, a set of
 * helpers shared with the calibration tests. A run starts with Diagnose and has ended once
 * StateChanged fires with Diagnosing false. Each item's result then reads PASS, FAIL or "----".
 * When a slot fails, its unit is masked and the associated zero cancel drops that unit's
 * correction, and Recover unmasks it again. Further tests cover reading the last results from
 * another context, an error raised once, and stopping a long test with Abort or Dispose.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;

/// <summary>
/// Helpers of the self-test and calibration tests.
/// </summary>
public static class SelfTestRuns
{
    /// <summary>
    /// Starts a background run and waits until its state shows it ended.
    /// </summary>
    public static void RunToEnd(Func<bool> start, Func<bool> busy, AutoResetEvent stateChanged)
    {
        Assert.True(start());
        WaitForEnd(busy, stateChanged);
    }

    /// <summary>
    /// Each wait must succeed within 30 s. The loop repeats while busy is true, so signals raised
    /// before the run ends do not count as its end.
    /// </summary>
    public static void WaitForEnd(Func<bool> busy, AutoResetEvent stateChanged)
    {
        do { Assert.True(stateChanged.WaitOne(30000)); } while (busy());
    }

    public static void WaitUntil(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Polls every 10 ms and fails the test after 30 s.
        while (!condition()) { Assert.True(watch.ElapsedMilliseconds < 30000); Thread.Sleep(10); }
    }

    public static bool Masked(SetupContext context, string resource)
    {
        // A unit counts as masked when Map returns null for it or throws
        // ArgumentOutOfRangeException for its name.
        try { return context.Configuration.Map[new ResourceDescriptor(resource)] == null; }
        catch (ArgumentOutOfRangeException) { return true; }
    }

    /// <summary>
    /// A zero cancel with the offset of one SMU measured and applied.
    /// </summary>
    public static ISmuZeroCancelItem MeasureZeroCancel(SmuZeroCancel zeroCancel, string target)
    {
        // Array.Find returns null when no item matches, which makes the next line throw.
        ISmuZeroCancelItem item = Array.Find(zeroCancel.ToArray(), i => i.Target.Name == target);
        item.Subjected = true;
        item.IntegTime = item.IntegTimes[0];
        RunToEnd(zeroCancel.Measure, () => zeroCancel.Measuring, zeroCancel.StateChanged);
        Assert.True(item.Applied);
        return item;
    }
}

public class UnitDiagnosisTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;

    public UnitDiagnosisTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    private IUnitDiagnosisItem Item(UnitDiagnosis diagnosis, string target)
    {
        for (int i = 0; i < diagnosis.Count; i++)
        {
            if (diagnosis[i].Target.Name == target) { return diagnosis[i]; }
        }
        throw new ArgumentException(target);
    }

    [Fact]
    public void FailedSlotIsMaskedWithNotesAndRecovered()
    {
        // Slot 3 fails the self-test.
        mainframe.FailingSlots.Add(3);
        var zeroCancel = new SmuZeroCancel(context);
        ISmuZeroCancelItem offset = SelfTestRuns.MeasureZeroCancel(zeroCancel, "SMU3");
        var diagnosis = new UnitDiagnosis(context);
        // Associating the zero cancel lets the failed slot's correction be removed, as
        // offset.Applied shows below.
        diagnosis.Associate(zeroCancel);

        SelfTestRuns.RunToEnd(diagnosis.Diagnose, () => diagnosis.Diagnosing, diagnosis.StateChanged);
        diagnosis.ThrowRuntimeException();

        // The mainframe item comes first, then one for each occupied slot.
        Assert.Equal(11, diagnosis.Count);
        Assert.Equal("GNDU+ADC", diagnosis[0].Target.Name);
        IUnitDiagnosisItem failed = Item(diagnosis, "SMU3");
        Assert.Equal("FAIL", failed.Result.Name);
        Assert.Contains("Slot 3 failed the self-test.", failed.Notes);
        Assert.True(SelfTestRuns.Masked(context, "SMU3"));
        Assert.False(offset.Applied);
        for (int i = 0; i < diagnosis.Count; i++)
        {
            if (diagnosis[i] != failed) { Assert.Equal("PASS", diagnosis[i].Result.Name); }
        }
        Assert.Equal("", Item(diagnosis, "SMU2").Notes);

        // Recovery brings the failed slot back; it is refused until the run's thread has ended.
        SelfTestRuns.WaitUntil(diagnosis.Recover);
        // A recovered slot's result is reset to "----".
        Assert.Equal("----", failed.Result.Name);
        Assert.False(SelfTestRuns.Masked(context, "SMU3"));
    }

    [Fact]
    public void LastResultsAreQueriedAndAnErrorIsThrownOnce()
    {
        mainframe.FailingMainframe = true;
        var first = new UnitDiagnosis(context);
        // The disabled item is not tested and keeps "----".
        first[1].Enabled = false;
        SelfTestRuns.RunToEnd(first.Diagnose, () => first.Diagnosing, first.StateChanged);
        Assert.Equal("FAIL", first[0].Result.Name);
        Assert.Equal("----", first[1].Result.Name);

        // Another context reads the last results without running the test again.
        mainframe.FailingMainframe = false;
        var other = new SetupContext(new ControlUnitIO(mainframe));
        var second = new UnitDiagnosis(other);
        // The second diagnosis reads the instrument's last results without running a test. Item 1,
        // disabled in first, reads PASS here.
        Assert.True(second.QueryLastResults());
        Assert.Equal("FAIL", second[0].Result.Name);
        Assert.Equal("PASS", second[1].Result.Name);

        // An offline run still ends, and its error is raised once only.
        mainframe.Online = false;
        SelfTestRuns.RunToEnd(second.Diagnose, () => second.Diagnosing, second.StateChanged);
        mainframe.Online = true;
        Assert.Throws<OfflineOperationException>(() => second.ThrowRuntimeException());
        second.ThrowRuntimeException();
    }

    [Fact]
    public void AbortStopsTheRunningTest()
    {
        // The self-test is set to take 20 s, so finishing within 10 s shows the abort cut it
        // short.
        mainframe.SelfTestDuration = TimeSpan.FromSeconds(20);
        var diagnosis = new UnitDiagnosis(context);
        Stopwatch watch = Stopwatch.StartNew();
        Assert.True(diagnosis.Diagnose());
        SelfTestRuns.WaitUntil(() => mainframe.SelfTestRunning);

        // Nothing else starts while a test runs.
        Assert.False(diagnosis.Diagnose());
        Assert.False(diagnosis.Recover());
        Assert.False(diagnosis.QueryLastResults());
        diagnosis.Abort();
        SelfTestRuns.WaitForEnd(() => diagnosis.Diagnosing, diagnosis.StateChanged);

        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        Assert.False(mainframe.SelfTestRunning);
        // An aborted run leaves every result at "----", and ThrowRuntimeException returns, so the
        // abort is not recorded as an error.
        for (int i = 0; i < diagnosis.Count; i++) { Assert.Equal("----", diagnosis[i].Result.Name); }
        diagnosis.ThrowRuntimeException();
    }

    [Fact]
    public void DisposeStopsTheRunningTestAndReturns()
    {
        mainframe.SelfTestDuration = TimeSpan.FromSeconds(20);
        var diagnosis = new UnitDiagnosis(context);
        Stopwatch watch = Stopwatch.StartNew();
        Assert.True(diagnosis.Diagnose());
        SelfTestRuns.WaitUntil(() => mainframe.SelfTestRunning);

        // Dispose stops the running test and returns within the 10 s bound, with Diagnosing false.
        diagnosis.Dispose();

        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        Assert.False(diagnosis.Diagnosing);
        Assert.False(mainframe.SelfTestRunning);
    }
}
