/*
 * Runs list sweeps and multi-channel sweeps against a SimulatedMainframe whose SMU2 load is set to
 * 1 kOhm, while the other units keep SimulatedMainframe.DefaultLoad. Sinking attaches a row
 * collector to any MeasurementFunction. List and MultiChannel build base setups that the tests
 * extend with biases, pulses and secondary sweeps, and Names reads the column names of a
 * descriptor set. Each test checks the measured values row by row against the loads and checks the
 * closing null row. Tests also check the output levels left when bias is retentive and setups
 * refused by InspectSetups or Invoke.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;

public class ListSweepTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;
    private List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

    public ListSweepTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
        // SMU2's 1 kOhm load means a 2 V bias on it draws 2e-3 A, while the other units divide by
        // SimulatedMainframe.DefaultLoad.
        mainframe.Loads[2] = 1e3;
    }

    /// <summary>
    /// Returns the function it was given, with its own type, so builders can wrap a constructor
    /// call and keep using the result.
    /// </summary>
    private T Sinking<T>(T function) where T : MeasurementFunction
    {
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });
        return function;
    }

    /// <summary>
    /// A voltage list on SMU1, into its 1 MOhm load; SMU1 to SMU3 connected.
    /// </summary>
    private IvListSweepSetupFunction List(params double[] values)
    {
        var function = Sinking(new IvListSweepSetupFunction(context));
        function.Port.Units = new[] { "SMU1", "SMU2", "SMU3" };
        SmuPrimaryListSweepSetup primary = function.Sweep.Primary;
        primary.SmuName = "SMU1";
        primary.Values = values;
        primary.Compliance = 0.1;
        return function;
    }

    /// <summary>
    /// SMU1 from 0 to 1 V and SMU2, into its 1 kOhm load, from 0 to -2 V together in 5 steps.
    /// </summary>
    private MultiChannelIvSweepSetupFunction MultiChannel()
    {
        // Both channels share Count 5, so SMU1 steps by 0.25 V and SMU2 by -0.5 V from 0. The
        // third point is 0.5 V on SMU1 and -1 V, -1e-3 A on SMU2.
        var function = Sinking(new MultiChannelIvSweepSetupFunction(context));
        function.Port.Units = new[] { "SMU1", "SMU2", "SMU3" };
        function.Sweep.Primary.Sequence.Add(new MultiChannelIvSweepSourceSetup.Element { Sweep = new SmuMultiChannelSweepSetup { SmuName = "SMU1", Stop = 1, Count = 5, Compliance = 0.1 } });
        function.Sweep.Primary.Sequence.Add(new MultiChannelIvSweepSourceSetup.Element { Sweep = new SmuMultiChannelSweepSetup { SmuName = "SMU2", Stop = -2, Count = 5, Compliance = 0.1 } });
        return function;
    }

    private static string[] Names(DatumDescriptorSet set)
    {
        var names = new string[set.Count];
        for (int i = 0; i < set.Count; i++) { names[i] = set[i].Name; }
        return names;
    }

    [Fact]
    public void ListOfFiveValuesGivesFiveRowsFollowingTheLoad()
    {
        double[] values = { 0.5, -1, 2, 0, 1.5 };
        IvListSweepSetupFunction function = List(values);
        // VName and IName rename the bias columns to Vb and Ib.
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU2", Value = 2, Compliance = 0.1, VName = "Vb", IName = "Ib" });
        function.Timing.Hold = 0.01;
        function.Timing.Delay = 0.001;
        // Selecting everything CollectData offers gives the five columns checked below.
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "Vb", "Ib", "Time" }, Names(function.GetData()));
        Assert.Equal(6, rows.Count);
        Assert.Null(rows[5]);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(values[i], rows[i][0].Value, 1e-9);
            Assert.Equal(values[i] / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            Assert.Equal(2, rows[i][2].Value);
            Assert.Equal(2e-3, rows[i][3].Value, 1e-9);
            // Time is hold plus delay per point counted from 1, so the first point is at 0.011 s
            // and the fifth at 0.015 s. The multi-channel test below expects its first point at
            // the hold time alone.
            Assert.Equal(0.01 + 0.001 * (i + 1), rows[i][4].Value, 1e-9);
        }
        // With no secondary sweep Var2Count is 0.
        Assert.Equal(0, function.Var2Count);
        Assert.False(mainframe.IsConnected(1));
    }

    [Fact]
    public void SecondaryListAndPulsedPointsFollowTheLoadAndStandAtTheBase()
    {
        IvListSweepSetupFunction function = List(1, 2, 3);
        function.Sweep.Primary.Pulsed = true;
        function.Sweep.Primary.Base = 0.5;
        function.Sweep.Primary.BiasRetentive = true;
        SmuSecondaryListSweepSetup secondary = function.Sweep.Secondary.Sweep;
        secondary.Enabled = true;
        secondary.SmuName = "SMU2";
        secondary.Values = new[] { 1.0, -1.0 };
        secondary.Compliance = 0.1;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "SMU2:V", "SMU2:I", "Time" }, Names(function.GetData()));
        Assert.Equal(2, function.Var2Count);
        // Three primary values times two secondary values give six rows, plus the closing null.
        Assert.Equal(7, rows.Count);
        for (int i = 0; i < 6; i++)
        {
            // The primary runs inside the secondary: v cycles 1, 2, 3, while v2 is 1 for the first
            // three rows and -1 for the rest. Row 4 therefore has v = 2 and an SMU2 current of
            // -1e-3 A.
            double v = i % 3 + 1, v2 = i < 3 ? 1 : -1;
            Assert.Equal(v, rows[i][0].Value, 1e-9);
            Assert.Equal(v / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            Assert.Equal(v2, rows[i][2].Value);
            Assert.Equal(v2 / 1e3, rows[i][3].Value, 1e-9);
        }
        // The outputs are retained: the pulsed channel stands at its base, the secondary at its
        // last value.
        Assert.Equal(0.5, mainframe.OutputVoltage(1));
        Assert.Equal(-1, mainframe.OutputVoltage(2));
    }

    [Fact]
    public void PulsedBiasPulsesAtEachPointWhileTheListIsForced()
    {
        IvListSweepSetupFunction function = List(1, 2);
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU2", Value = 2, Compliance = 0.1, Pulsed = true, Base = 0.5 });
        function.Sweep.Primary.BiasRetentive = true;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        // Two list points and the closing null.
        Assert.Equal(3, rows.Count);
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal((i + 1) / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            // The bias current is measured at its 2 V level, not at the 0.5 V base, which gives
            // 2e-3 A through 1 kOhm.
            Assert.Equal(2e-3, rows[i][3].Value, 1e-9);
        }
        // The list holds its last point; the bias stands at its base.
        Assert.Equal(2, mainframe.OutputVoltage(1));
        Assert.Equal(0.5, mainframe.OutputVoltage(2));
    }

    [Fact]
    public void ListSweepRefusesWhatTheSmuOrThePulseCannotDo()
    {
        // 250 V is refused, and so is an empty list, both by InspectSetups without running
        // anything.
        IvListSweepSetupFunction function = List(1, 250);
        Assert.Throws<ArgumentOutOfRangeException>(() => function.InspectSetups());
        function.Sweep.Primary.Values = new double[0];
        Assert.Throws<ArgumentOutOfRangeException>(() => function.InspectSetups());

        // One power line cycle of the A/D converter does not fit into a 5 ms pulse.
        function.Sweep.Primary.Values = new[] { 1.0 };
        function.Sweep.Primary.Pulsed = true;
        function.Pulse.Width = 0.005;
        Assert.Throws<ArgumentOutOfRangeException>(() => function.Invoke());
        // Only the closing null reaches the sinker when the pulse setup is refused.
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);
    }

    [Fact]
    public void TwoChannelSweepGivesBothChannelsInEachRow()
    {
        MultiChannelIvSweepSetupFunction function = MultiChannel();
        function.Timing.Hold = 0.01;
        function.Timing.Delay = 0.001;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "SMU2:V", "SMU2:I", "Time" }, Names(function.GetData()));
        // Five steps and the closing null.
        Assert.Equal(6, rows.Count);
        Assert.Null(rows[5]);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(0.25 * i, rows[i][0].Value, 1e-9);
            Assert.Equal(0.25 * i / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            Assert.Equal(-0.5 * i, rows[i][2].Value, 1e-9);
            Assert.Equal(-0.5 * i / 1e3, rows[i][3].Value, 1e-9);
            Assert.Equal(0.01 + 0.001 * i, rows[i][4].Value, 1e-9);
        }
        // SMU2 is disconnected once the sweep ends.
        Assert.False(mainframe.IsConnected(2));
    }

    [Fact]
    public void PulsedChannelAndPulsedSecondarySweepStandAtTheirBases()
    {
        MultiChannelIvSweepSetupFunction function = MultiChannel();
        // Sequence[1] is the SMU2 channel, made pulsed with a -0.1 V base.
        SmuMultiChannelSweepSetup pulsed = function.Sweep.Primary.Sequence[1].Sweep;
        pulsed.MultiChannelPulsed = true;
        pulsed.Base = -0.1;
        function.Sweep.Primary.BiasRetentive = true;
        SmuSecondarySweepSetup secondary = function.Sweep.Secondary.Sweep;
        secondary.Enabled = true;
        secondary.SmuName = "SMU3";
        secondary.Stop = 1;
        // The secondary steps SMU3 from 0 to 1 V in 2 points, pulsed with a 0.2 V base.
        secondary.Count = 2;
        secondary.Compliance = 0.1;
        secondary.Pulsed = true;
        secondary.Base = 0.2;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(2, function.Var2Count);
        // Five primary points times two secondary points, plus the closing null.
        Assert.Equal(11, rows.Count);
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(-0.5 * (i % 5) / 1e3, rows[i][3].Value, 1e-9);
            // i / 5 is integer division, so SMU3's voltage is 0 for rows 0 to 4 and 1 for rows 5
            // to 9. Column 5 is that voltage over the default load.
            Assert.Equal(i / 5, rows[i][4].Value);
            Assert.Equal(i / 5 / SimulatedMainframe.DefaultLoad, rows[i][5].Value, 1e-12);
        }
        // With BiasRetentive, the pulsed SMU2 rests at its -0.1 V base, SMU1 at its last point of
        // 1 V, and the pulsed SMU3 at its 0.2 V base.
        Assert.Equal(-0.1, mainframe.OutputVoltage(2));
        Assert.Equal(1, mainframe.OutputVoltage(1));
        Assert.Equal(0.2, mainframe.OutputVoltage(3));
    }

    [Fact]
    public void MultiChannelSweepRefusesMismatchedChannelsAnUnconnectedOneAndAnOverlongDutyCycle()
    {
        MultiChannelIvSweepSetupFunction function = MultiChannel();
        // Channels of one multi-channel sweep must share their Count: 4 against 5 throws
        // ArgumentException, and setting 5 again passes InspectSetups.
        function.Sweep.Primary.Sequence[1].Sweep.Count = 4;
        Assert.Throws<ArgumentException>(() => function.InspectSetups());
        function.Sweep.Primary.Sequence[1].Sweep.Count = 5;
        function.InspectSetups();

        // SMU2 is not connected, so the instrument refuses its sweep and nothing is measured.
        function.Port.Units = new[] { "SMU1" };
        Assert.Throws<GenericSetupException>(() => function.Invoke());
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);

        function.Port.Units = new[] { "SMU1", "SMU2" };
        function.Sweep.Primary.Sequence[0].Sweep.MultiChannelPulsed = true;
        // With SMU1 pulsed at an 80 ms period, Invoke refuses the pulse timing with
        // ArgumentOutOfRangeException, which the test's name counts as an overlong duty cycle.
        function.Pulse.Period = new QualifiedDouble(0.08);
        Assert.Throws<ArgumentOutOfRangeException>(() => function.Invoke());
    }
}
