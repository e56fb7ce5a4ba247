/*
 * Runs IvSweepSetupFunction against a SimulatedMainframe whose outputs drive simulated loads. A
 * data sinker records every row the function delivers, and a null row always ends a run. Expected
 * currents follow Ohm's law from the voltages: the default load on each unit unless the test sets
 * one in mainframe.Loads. The tests cover bias and secondary sweeps, compliance marks, pulsed and
 * synchronous sweeps with retained bases, aborting from another thread, and the errors raised at
 * set-up, during a run and on data naming. These tests use their own context and do not touch the
 * global one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Stubs;
using Xunit;

public class IvSweepTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;
    /// <summary>
    /// Rows from every Invoke in one test accumulate here, so a test that invokes twice either
    /// clears the list or counts the rows from both runs.
    /// </summary>
    private List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

    public IvSweepTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    /// <summary>
    /// A voltage sweep on SMU1 from 0 V in the steps given, into its 1 MOhm load; SMU1 and SMU2
    /// connected.
    /// </summary>
    private IvSweepSetupFunction Sweep(int steps, double stop, double compliance)
    {
        // Count is the number of points from 0 to stop, so 11 points to 1 V step by 0.1 V.
        var function = new IvSweepSetupFunction(context);
        function.Port.Units = new[] { "SMU1", "SMU2" };
        SmuPrimarySweepSetup primary = function.Sweep.Primary.Sweep;
        primary.SmuName = "SMU1";
        primary.Stop = stop;
        primary.Count = steps;
        primary.Compliance = compliance;
        // Each row is cloned before it is stored, so the stored values do not depend on the
        // delivered array staying unchanged; the null that ends a run is stored as null.
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });
        return function;
    }

    private static string[] Names(DatumDescriptorSet set)
    {
        // Collects the descriptor names in set order, so the tests can compare the data columns as
        // one array.
        var names = new string[set.Count];
        for (int i = 0; i < set.Count; i++) { names[i] = set[i].Name; }
        return names;
    }

    [Fact]
    public void SweepWithABiasGivesOneRowPerStepFollowingTheLoads()
    {
        IvSweepSetupFunction function = Sweep(11, 1, 0.1);
        // SMU2's load is 1 kOhm, so a 2 V bias into it draws 2e-3 A.
        mainframe.Loads[2] = 1e3;
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU2", Value = 2, Compliance = 0.1, VName = "Vb", IName = "Ib" });
        function.Timing.Hold = 0.01;
        function.Timing.Delay = 0.001;
        DatumDescriptorSet selection = function.CollectData();
        // A name that no unit measures is added, and its column comes back as NaN marked invalid.
        selection.Add(new DatumDescriptor("None"));
        function.SelectData(selection);

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "Vb", "Ib", "Time", "None" }, Names(function.GetData()));
        // Eleven points plus the closing null give 12 rows.
        Assert.Equal(12, rows.Count);
        Assert.Null(rows[11]);
        for (int i = 0; i < 11; i++)
        {
            Assert.Equal(0.1 * i, rows[i][0].Value, 1e-9);
            Assert.Equal(0.1 * i / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            Assert.Equal(2, rows[i][2].Value);
            Assert.Equal(2e-3, rows[i][3].Value, 1e-9);
            // The time column starts at the 0.01 s hold and grows by the 0.001 s delay each step;
            // step 5 gives 0.015 s.
            Assert.Equal(0.01 + 0.001 * i, rows[i][4].Value, 1e-9);
            Assert.True(double.IsNaN(rows[i][5].Value));
            Assert.False(rows[i][5].Validity.Valid);
        }
        // Without a secondary sweep there is no second variable, so Var2Count is 0.
        Assert.Equal(0, function.Var2Count);
        // The outputs went down behind the sweep and the ports are idle.
        Assert.False(mainframe.IsConnected(1));
        Assert.False(mainframe.IsConnected(2));
    }

    [Fact]
    public void SecondarySweepMultipliesTheRowsAndComplianceIsMarked()
    {
        // Eleven points to 10 V step by 1 V; the compliance is 5 uA.
        IvSweepSetupFunction function = Sweep(11, 10, 5e-6);
        SmuSecondarySweepSetup secondary = function.Sweep.Secondary.Sweep;
        secondary.Enabled = true;
        secondary.SmuName = "SMU2";
        secondary.Stop = 1;
        secondary.Count = 3;
        secondary.Compliance = 0.1;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "SMU2:V", "SMU2:I", "Time" }, Names(function.GetData()));
        // Three secondary values times 11 primary points give 33 rows, plus the closing null makes
        // 34.
        Assert.Equal(3, function.Var2Count);
        Assert.Equal(34, rows.Count);
        Assert.Null(rows[33]);
        for (int i = 0; i < 33; i++)
        {
            // Integer division picks the secondary step: row 25 is primary 3 V with secondary 0.5
            // * 2 = 1 V.
            double v = i % 11, v2 = 0.5 * (i / 11);
            // Past 5 V the 1 MOhm load would draw more than the 5 uA compliance.
            Assert.Equal(Math.Min(v, 5) / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-11);
            Assert.Equal(v > 5 ? "Compliance" : "", rows[i][1].Validity.Description);
            Assert.Equal(v2, rows[i][2].Value);
            // SMU2's load is left at the default here, so its current is its voltage over that
            // default load.
            Assert.Equal(v2 / SimulatedMainframe.DefaultLoad, rows[i][3].Value, 1e-12);
        }
    }

    [Fact]
    public void PulsedSweepWithASynchronousSmuFollowsTheLoadsAndStandsAtTheBases()
    {
        // Five points to 2 V step by 0.5 V, while the synchronous SMU2 runs from 1 V down to -1 V
        // over the same five points.
        IvSweepSetupFunction function = Sweep(5, 2, 0.1);
        mainframe.Loads[2] = 1e3;
        SmuPrimarySweepSetup primary = function.Sweep.Primary.Sweep;
        primary.PrimaryPulsed = true;
        primary.Base = 0.5;
        SmuPrimarySweepSetup.SynchronousSweep synchronous = primary.Synchronous;
        synchronous.Enabled = true;
        synchronous.SmuName = "SMU2";
        synchronous.Start = 1;
        synchronous.Stop = -1;
        synchronous.Compliance = 0.1;
        synchronous.Base = -0.2;
        // BiasRetentive keeps the outputs after the run, so the final checks can read where each
        // unit stands.
        function.Sweep.Primary.BiasRetentive = true;
        function.SelectData(function.CollectData());

        // Without the pulse's timing the instrument refuses the pulsed sweep.
        Assert.Throws<GenericSetupException>(() => function.Invoke());
        // The refused run leaves its closing null in the list, so it is cleared before the real
        // run.
        rows.Clear();
        function.Pulse.Pulse.Enabled = true;
        Assert.True(function.Invoke());

        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "SMU2:V", "SMU2:I", "Time" }, Names(function.GetData()));
        Assert.Equal(6, rows.Count);
        for (int i = 0; i < 5; i++)
        {
            double v = 0.5 * i, v2 = 1 - 0.5 * i;
            Assert.Equal(v, rows[i][0].Value, 1e-9);
            Assert.Equal(v / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            Assert.Equal(v2, rows[i][2].Value, 1e-9);
            // The synchronous SMU2 drives the 1 kOhm load; at row 1 it is 0.5 V and draws 5e-4 A.
            Assert.Equal(v2 / 1e3, rows[i][3].Value, 1e-9);
        }
        // The pulsed units end at their bases, 0.5 V on SMU1 and -0.2 V on SMU2, rather than at
        // their last pulse.
        Assert.Equal(0.5, mainframe.OutputVoltage(1));
        Assert.Equal(-0.2, mainframe.OutputVoltage(2));

        // A 50 ms pulse every 80 ms is over the duty cycle: refused before the trigger.
        rows.Clear();
        // A 0.08 s period against the 0.05 s pulse is a 62.5% duty cycle; the run is refused and
        // only its closing null is delivered.
        function.Pulse.Pulse.Period = 0.08;
        Assert.Throws<ArgumentOutOfRangeException>(() => function.Invoke());
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);
    }

    [Fact]
    public void PulsedBiasIsMeasuredAtItsPulseAndStandsAtItsBase()
    {
        // Three points to 1 V step by 0.5 V; the bias is pulsed to 2 V from a 0.5 V base.
        IvSweepSetupFunction function = Sweep(3, 1, 0.1);
        mainframe.Loads[2] = 1e3;
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU2", Value = 2, Compliance = 0.1, Pulsed = true, Base = 0.5 });
        function.Sweep.Primary.BiasRetentive = true;
        function.Pulse.Pulse.Enabled = true;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(4, rows.Count);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(0.5 * i / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            // The bias current is read during its pulse: 2 V over 1 kOhm is 2e-3 A, not the base's
            // 5e-4 A.
            Assert.Equal(2e-3, rows[i][3].Value, 1e-9);
        }
        // The unpulsed sweep unit stays at its last value of 1 V, while the pulsed bias returns to
        // its 0.5 V base.
        Assert.Equal(1, mainframe.OutputVoltage(1));
        Assert.Equal(0.5, mainframe.OutputVoltage(2));
    }

    [Fact]
    public void AbortEndsARunWithFalse()
    {
        IvSweepSetupFunction function = Sweep(11, 1, 0.1);
        // A five-minute sweep time keeps the run going until it is aborted.
        mainframe.SweepTime = TimeSpan.FromMinutes(5);
        bool? result = null;
        Exception error = null;
        var run = new Thread(() =>
        {
            try { result = function.Invoke(); }
            catch (Exception e) { error = e; }
        });
        run.Start();

        // The wait is up to 10 s for the mainframe to report it is sweeping, so Abort is only
        // called once the run is under way.
        Assert.True(SpinWait.SpinUntil(() => mainframe.Sweeping, 10000));
        Assert.True(function.Running);
        function.Abort();
        Assert.True(run.Join(10000));

        // An aborted run returns false without throwing, stops the mainframe, and delivers only
        // the closing null.
        Assert.Null(error);
        Assert.False(result);
        Assert.False(function.Running);
        Assert.False(mainframe.Sweeping);
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);
    }

    [Fact]
    public void SetupErrorsAnOpenInterlockAndDuplicateNamesAreThrown()
    {
        // SMU1 is not connected, so the instrument refuses its sweep and nothing is measured.
        IvSweepSetupFunction function = Sweep(11, 1, 0.1);
        function.Port.Units = new[] { "SMU2" };
        // The refused run delivers only its closing null.
        Assert.Throws<GenericSetupException>(() => function.Invoke());
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);

        // The interlock opened during the run: the data arrive, then the run throws.
        function.Port.Units = new[] { "SMU1" };
        mainframe.InterlockOpen = true;
        Assert.Throws<InterlockOpenException>(() => function.Invoke());
        // The earlier refused run left one null, and this run adds 11 points and a null, making
        // 13.
        Assert.Equal(13, rows.Count);
        mainframe.InterlockOpen = false;

        // More than the SMU allows.
        function.Sweep.Primary.Sweep.Compliance = 1;
        Assert.Throws<ArgumentOutOfRangeException>(() => function.InspectSetups());

        // The bias names its current SMU1:I, the same name as the sweep's own current column.
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU2", IName = "SMU1:I" });
        var selection = new DatumDescriptorSet();
        selection.Add(new DatumDescriptor("SMU1:I"));
        function.SelectData(selection);
        // The duplicate is only found when the data set is built by GetData, not when the
        // selection is made.
        Assert.Throws<DuplicateDataNameException>(() => function.GetData());
    }
}
