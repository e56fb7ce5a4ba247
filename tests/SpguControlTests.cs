/*
 * Tests SpguControlSetupFunction, which runs a pulse generator burst while an SMU bias is forced
 * and monitored. Burst builds the function with its sinker, and Select must run before Invoke so
 * that the rows carry the monitor and bias columns. The sinker stores a clone of each row in rows
 * and keeps the final null that marks the end of data. The tests check that a burst runs to its
 * end, that Abort stops the pulsing and makes Invoke return false, and that Preset moves the run
 * to another instrument. They also check that a free run and a pulse outside its period are
 * refused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Stubs;
using Xunit;

public class SpguControlTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;
    /// <summary>
    /// The collected rows, shared by Burst's sinker and the assertions.
    /// </summary>
    private List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

    public SpguControlTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    /// <summary>
    /// A burst of pulses 50 ms apart on both outputs of the pulse generator in slot 9, with 1 V
    /// on SMU1 into its 1 MOhm load.
    /// </summary>
    private SpguControlSetupFunction Burst(int count)
    {
        var function = new SpguControlSetupFunction(context);
        function.Port.Units = new[] { "SMU1" };
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU1", Value = 1, Compliance = 0.1 });
        // With a 50 ms period, output 1 pulses for 10 ms. Output 2 starts 20 ms in and ends at 30
        // ms, so both fit within one period.
        function.Spgu.Period = 0.05;
        function.Spgu.Pulses.Add(new SpguPulseSetup { SpguName = "SPGU9", Width = 0.01, Peak = 5 });
        function.Spgu.Pulses.Add(new SpguPulseSetup { SpguName = "SPGU9", Output = 2, Delay = 0.02, Width = 0.01, Base = -1, Peak = 1 });
        function.Spgu.RunControl.BurstCount = count;
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });
        return function;
    }

    /// <summary>
    /// The monitor's and the bias's columns.
    /// </summary>
    private void Select(SpguControlSetupFunction function)
    {
        DatumDescriptorSet selection = function.CollectData();
        // The function's own descriptors and the bias's columns go into one set, giving SMU1:V,
        // SMU1:I, Pulses and Time.
        function.Bias.CollectData(selection);
        function.SelectData(selection);
    }

    [Fact]
    public void BurstRunsToItsEndWithMonitorRows()
    {
        SpguControlSetupFunction function = Burst(10);
        Select(function);
        var clock = Stopwatch.StartNew();

        Assert.True(function.Invoke());

        // The rows came until the pulse generator reported the burst done, one every 5 ms at
        // most, a hundredth of the burst.
        double elapsed = clock.Elapsed.TotalSeconds;
        // Ten pulses at 50 ms take at least 0.5 s.
        Assert.InRange(elapsed, 0.5, 30);
        Assert.Equal(10, mainframe.Pulses);
        Assert.False(mainframe.Pulsing);
        DatumDescriptorSet data = function.GetData();
        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "Pulses", "Time" }, new[] { data[0].Name, data[1].Name, data[2].Name, data[3].Name });
        // At most one row per 5 ms plus two: after 0.6 s this allows 122 rows.
        Assert.InRange(rows.Count, 2.0, elapsed / 0.005 + 2);
        Assert.Null(rows[rows.Count - 1]);
        for (int i = 0; i < rows.Count - 1; i++)
        {
            Assert.Equal(1, rows[i][0].Value);
            // 1 V into 1 MOhm gives 1 uA.
            Assert.Equal(1e-6, rows[i][1].Value, 1e-12);
            // The pulse count never falls and stays between 1 and 10.
            Assert.InRange(rows[i][2].Value, i == 0 ? 1 : rows[i - 1][2].Value, 10);
            // Time is the count times the 50 ms period, so 4 pulses read 0.2 s.
            Assert.Equal(rows[i][2].Value * 0.05, rows[i][3].Value, 1e-12);
        }
        Assert.False(mainframe.IsConnected(1));
    }

    [Fact]
    public void AbortStopsThePulsesAndEndsTheRunWithFalse()
    {
        // 200 pulses take 10 s; the rows come every 100 ms.
        SpguControlSetupFunction function = Burst(200);
        Select(function);
        bool? result = null;
        // The result is nullable, so the assertion below also fails if Invoke never returned.
        var run = new Thread(() => result = function.Invoke());
        run.Start();

        // Three rows show the burst is under way before the abort.
        Assert.True(SpinWait.SpinUntil(() => rows.Count >= 3, 10000));
        Assert.True(mainframe.Pulsing);
        function.Abort();
        Assert.True(run.Join(10000));

        Assert.False(result);
        Assert.False(mainframe.Pulsing);
        // A count between 1 and 199 shows the burst stopped partway.
        Assert.InRange(mainframe.Pulses, 1, 199);
        Assert.Null(rows[rows.Count - 1]);
    }

    [Fact]
    public void ANewContextAFreeRunAndAPulseOutOfItsPeriodAreHandled()
    {
        // Preset on another instrument, the run and its monitor go there.
        SpguControlSetupFunction function = Burst(2);
        var other = new SimulatedMainframe();
        // Select runs after Preset, so the columns come from the new context.
        function.Preset(new SetupContext(new ControlUnitIO(other)));
        Select(function);
        Assert.True(function.Invoke());
        Assert.Equal(2, other.Pulses);
        Assert.Equal(0, mainframe.Pulses);
        // The second-to-last row is the last data row, since the final row is the null end marker.
        Assert.InRange(rows[rows.Count - 2][2].Value, 1, 2);

        // Invoke refuses the free run mode with InvalidOperationException.
        function.Spgu.RunControl.Effective = Sprm.Modes.Free;
        Assert.Throws<InvalidOperationException>(() => function.Invoke());

        // A 60 ms pulse in a 50 ms period is refused by the instrument, and the other mainframe is
        // not left pulsing.
        function.Spgu.RunControl.Effective = function.Spgu.RunControl.Duration;
        function.Spgu.RunControl.DurationTime = 0.05;
        function.Spgu.Pulses[0].Width = 0.06;
        Assert.Throws<GenericSetupException>(() => function.Invoke());
        Assert.False(other.Pulsing);
    }
}
