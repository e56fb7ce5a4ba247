/*
 * Exercises the items of a MainFrameDiagnosis built on a SimulatedMainframe. Instrument items
 * report PASS or FAIL from Diagnose, following the mainframe's fault and interlock flags.
 * Operator-checked items take their verdict from Confirm, and "----" marks an item that has no
 * result. The tests also cover the ResultUpdated signal, the lock that HighVoltageLed.Blink holds
 * until Confirm, clearing all results, and the exception thrown offline.
 */
using System;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;

public class MainFrameDiagnosisTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private MainFrameDiagnosis diagnosis;

    public MainFrameDiagnosisTests()
    {
        diagnosis = new MainFrameDiagnosis(new ControlUnitIO(mainframe));
    }

    [Fact]
    public void InstrumentTestsPassOnAHealthyMainframe()
    {
        // InterlockOpen passes when the mainframe reports the interlock open; the next test shows
        // InterlockClose failing in that state.
        mainframe.InterlockOpen = true;
        diagnosis.TriggerIO.Diagnose();
        diagnosis.DigitalIO.Diagnose();
        diagnosis.InterlockOpen.Diagnose();

        Assert.Equal("PASS", diagnosis.TriggerIO.Result.Name);
        Assert.Equal("PASS", diagnosis.DigitalIO.Result.Name);
        Assert.Equal("PASS", diagnosis.InterlockOpen.Result.Name);
        // WaitOne(0) checks the signal without blocking.
        Assert.True(diagnosis.ResultUpdated.WaitOne(0));
    }

    [Fact]
    public void FaultsAndAWrongInterlockStateFail()
    {
        mainframe.DigitalIOFault = true;
        mainframe.InterlockOpen = true;
        diagnosis.DigitalIO.Diagnose();
        diagnosis.InterlockClose.Diagnose();
        diagnosis.TriggerIO.Diagnose();

        Assert.Equal("FAIL", diagnosis.DigitalIO.Result.Name);
        Assert.Equal("FAIL", diagnosis.InterlockClose.Result.Name);
        // A digital I/O fault leaves the trigger I/O result untouched.
        Assert.Equal("PASS", diagnosis.TriggerIO.Result.Name);
    }

    [Fact]
    public void DisabledItemKeepsItsResult()
    {
        diagnosis.TriggerIO.Diagnose();
        mainframe.TriggerIOFault = true;
        diagnosis.TriggerIO.Enabled = false;
        // Diagnose on a disabled item keeps the earlier PASS although the trigger fault is now
        // set.
        diagnosis.TriggerIO.Diagnose();

        Assert.Equal("PASS", diagnosis.TriggerIO.Result.Name);
    }

    [Fact]
    public void HighVoltageLedBlinksUntilConfirmedFromAnotherThread()
    {
        diagnosis.HighVoltageLed.Blink();
        Assert.True(mainframe.HighVoltageLedBlinking);

        // Confirm runs on a different thread than Blink; Confirm(false) records FAIL and stops the
        // blinking.
        var confirm = new Thread(() => diagnosis.HighVoltageLed.Confirm(false));
        confirm.Start();
        confirm.Join();

        Assert.False(mainframe.HighVoltageLedBlinking);
        Assert.Equal("FAIL", diagnosis.HighVoltageLed.Result.Name);
        // The lock held since Blink is free again for other threads.
        var other = new Thread(() => diagnosis.TriggerIO.Diagnose());
        other.Start();
        // The 5 s timeout turns a lock that was never released into a failure instead of a hang.
        Assert.True(other.Join(5000));
    }

    [Fact]
    public void HighVoltageLedAbortLeavesItUndiagnosed()
    {
        diagnosis.HighVoltageLed.Blink();
        // Abort stops the blinking without a verdict, so the result stays at "----".
        diagnosis.HighVoltageLed.Abort();

        Assert.False(mainframe.HighVoltageLedBlinking);
        Assert.Equal("----", diagnosis.HighVoltageLed.Result.Name);
    }

    [Fact]
    public void OperatorVerdictsAreRecordedAndClearedTogether()
    {
        diagnosis.TouchPanel.Confirm(true);
        diagnosis.Lcd.Confirm(false);
        diagnosis.MeasurementLed.Confirm(true);
        diagnosis.Keys.Confirm(false);
        // The knob item is built on its own, outside the diagnosis list.
        var knob = new MainFrameDiagnosisRotaryKnob();
        knob.Confirm(false);

        Assert.Equal(new[] { "PASS", "FAIL", "PASS", "FAIL", "FAIL" },
            new[] { diagnosis.TouchPanel.Result.Name, diagnosis.Lcd.Result.Name, diagnosis.MeasurementLed.Result.Name, diagnosis.Keys.Result.Name, knob.Result.Name });

        // Resetting first means the wait below sees only the signal from ClearResults.
        diagnosis.ResultUpdated.Reset();
        diagnosis.ClearResults();

        for (int i = 0; i < diagnosis.Count; i++) { Assert.Equal("----", diagnosis[i].Result.Name); }
        Assert.True(diagnosis.ResultUpdated.WaitOne(0));
        // The second wait fails, so the first one consumed the signal.
        Assert.False(diagnosis.ResultUpdated.WaitOne(0));
    }

    [Fact]
    public void OfflineInstrumentThrows()
    {
        // The call does not throw while online; once Online is false, both it and a Diagnose throw
        // OfflineOperationException.
        diagnosis.ThrowRuntimeException();
        mainframe.Online = false;

        Assert.Throws<OfflineOperationException>(() => diagnosis.ThrowRuntimeException());
        Assert.Throws<OfflineOperationException>(() => diagnosis.DigitalIO.Diagnose());
    }
}
