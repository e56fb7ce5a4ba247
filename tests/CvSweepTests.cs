/*
 * Tests CvSweepSetupFunction on a simulated mainframe. Sweep builds a setup that steps CMU8's DC
 * bias as the primary sweep and its frequency as the secondary, with a data sinker recording every
 * row it receives. Tests set the simulated load, pick columns with CollectData and SelectData, and
 * run Invoke. They then check column names, row values, ranges and the mainframe's state, and also
 * cover abort and refused setups.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using CorrTraits = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.CorrTraits;
using Xunit;

public class CvSweepTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;
    /// <summary>
    /// Rows handed to the sinker, including the null that ends a run.
    /// </summary>
    private List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

    public CvSweepTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    /// <summary>
    /// The DC bias of CMU8 from -2 V to 2 V in 5 steps, at 100 kHz and at 1 MHz, in Cp-G.
    /// </summary>
    private CvSweepSetupFunction Sweep()
    {
        var function = new CvSweepSetupFunction(context);
        function.Port.Units = new[] { "CMU8", "SMU1" };
        CmuDcBiasSweepSetup primary = function.Sweep.Primary.Sweep;
        primary.CmuName = "CMU8";
        primary.StartValue = -2;
        primary.StopValue = 2;
        primary.Count = 5;
        CmuFrequencySweepSetup secondary = function.Sweep.Secondary.Sweep;
        secondary.CmuName = "CMU8";
        secondary.ACLevelValue = 0.03;
        secondary.Sequence.Add(new CmuFrequencySetup { FrequencyValue = 1e5 });
        secondary.Sequence.Add(new CmuFrequencySetup { FrequencyValue = 1e6 });
        function.Monitor.CmuName = "CMU8";
        // Each row is cloned so that stored rows stay independent of the array passed in. A null
        // row is kept as is, so the end of the run is recorded.
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });
        return function;
    }

    [Fact]
    public void BiasSweepAtTwoFrequenciesGivesABlockOfCpAndGAFrequency()
    {
        CvSweepSetupFunction function = Sweep();
        mainframe.CmuCapacitance = 1e-11;
        mainframe.CmuConductance = 1e-6;
        mainframe.CmuCapacitancePerVolt = 1e-12;
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU1", Value = 1, Compliance = 0.01 });
        var adc = (CmuAdcSetup)((ICvSweepSetupFunction)function).Adc;
        adc.Mode = CmuAdcSetup.Modes.Plc;
        adc.Coeff = 3;
        function.SelectData(function.CollectData());

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "CMU8:V", "SMU1:V", "SMU1:I", "Cp", "G", "Frequency", "CMU8:Vdc", "CMU8:Vac" }, Names(function.GetData()));
        Assert.Equal(2, function.Var2Count);
        // Five bias steps at two frequencies give 10 rows, one bias block per frequency, followed
        // by the null end marker.
        Assert.Equal(11, rows.Count);
        Assert.Null(rows[10]);
        for (int i = 0; i < 10; i++)
        {
            // i % 5 − 2 gives the bias −2, −1, 0, 1, 2 for i from 0 to 4 and again from 5 to 9, so
            // Cp at each step is 1e-11 + 1e-12·v. For i = 1, v = −1 and Cp = 9e-12.
            double v = i % 5 - 2;
            Assert.Equal(v, rows[i][0].Value, 1e-9);
            Assert.Equal(1, rows[i][1].Value);
            // The CMU measures; the bias SMU does not.
            Assert.False(rows[i][2].Validity.Valid);
            Assert.Equal(1e-11 + 1e-12 * v, rows[i][3].Value, 1e-16);
            Assert.Equal(1e-6, rows[i][4].Value, 1e-12);
            Assert.Equal(i < 5 ? 1e5 : 1e6, rows[i][5].Value);
        }
        // The Plc ADC setting with coefficient 3 is expected to reach the mainframe as averaging
        // {2, 3}.
        Assert.Equal(new[] { 2, 3 }, mainframe.CmuAveraging);
        Assert.False(mainframe.IsConnected(8));
        Assert.False(mainframe.IsConnected(1));

        // In Ls-Rs the same load gives its series equivalent.
        function.ImpedanceMode.Setting = CorrTraits.Models.InductanceAndResistanceInSeries;
        function.SelectData(function.CollectData());
        rows.Clear();
        Assert.True(function.Invoke());
        Assert.Equal(new[] { "CMU8:V", "SMU1:V", "SMU1:I", "Ls", "Rs", "Frequency", "CMU8:Vdc", "CMU8:Vac" }, Names(function.GetData()));
        // rows[1] is the 100 kHz step at −1 V, where the parallel load is C = 9e-12 and G = 1e-6.
        // Its series equivalent is Ls = −C/(G² + ω²C²) and Rs = G/(G² + ω²C²), each checked to a
        // relative 1e-3.
        double omega = 2 * Math.PI * 1e5, c = 9e-12, g = 1e-6, y2 = g * g + omega * omega * c * c;
        Assert.Equal(-c / y2, rows[1][3].Value, 1e-3 * c / y2);
        Assert.Equal(g / y2, rows[1][4].Value, 1e-3 * g / y2);
    }

    [Fact]
    public void LevelMonitorGivesEachStepsDcBiasAndTheAcLevelSetWithTheirRanges()
    {
        CvSweepSetupFunction function = Sweep();
        DatumDescriptorSet all = function.CollectData(), selection = new DatumDescriptorSet();
        selection.Add(all[all.IndexOf(new DatumDescriptor("CMU8:Vdc"))]);
        selection.Add(all[all.IndexOf(new DatumDescriptor("CMU8:Vac"))]);
        function.SelectData(selection);

        Assert.True(function.Invoke());

        DatumDescriptorSet columns = function.GetData();
        Assert.Equal(new[] { "CMU8:Vdc", "CMU8:Vac" }, Names(columns));
        QualifiedDoubleRange dcBias = ((MeasuredDatumDescriptor)columns[0]).Range, acLevel = ((MeasuredDatumDescriptor)columns[1]).Range;
        // The DC bias column ranges over the sweep from −2 to 2 V, and the AC level column ranges
        // from 0 to the 0.03 that was set.
        Assert.Equal(new[] { -2, 2, 0, 0.03 }, new[] { dcBias.Min.Value, dcBias.Max.Value, acLevel.Min.Value, acLevel.Max.Value });
        Assert.Equal(11, rows.Count);
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(i % 5 - 2, rows[i][0].Value, 1e-9);
            Assert.Equal(0.03, rows[i][1].Value, 1e-9);
        }
    }

    [Fact]
    public void AbortEndsARunWithFalse()
    {
        CvSweepSetupFunction function = Sweep();
        // A five-minute sweep keeps the run going long enough for Abort to land while the
        // mainframe is sweeping.
        mainframe.SweepTime = TimeSpan.FromMinutes(5);
        bool? result = null;
        var run = new Thread(() => result = function.Invoke());
        run.Start();

        Assert.True(SpinWait.SpinUntil(() => mainframe.Sweeping, 10000));
        function.Abort();
        Assert.True(run.Join(10000));

        // An aborted run returns false, stops the sweep and hands the sinker only the null end
        // marker.
        Assert.False(result);
        Assert.False(mainframe.Sweeping);
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);
    }

    [Fact]
    public void SetupErrorsAndSetupsOutOfRangeAreThrown()
    {
        // CMU8 is not connected, so the instrument refuses its bias sweep and nothing is measured.
        CvSweepSetupFunction function = Sweep();
        function.Port.Units = new[] { "SMU1" };
        Assert.Throws<GenericSetupException>(() => function.Invoke());
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);

        CmuFrequencySweepSetup secondary = function.Sweep.Secondary.Sweep;
        secondary.Sequence[1].FrequencyValue = 1e7;
        // InspectSetups refuses a 10 MHz frequency and an empty frequency list, accepts a single 1
        // kHz point, and refuses a 30 V stop bias.
        Assert.Throws<ArgumentOutOfRangeException>(() => function.InspectSetups());
        secondary.Sequence.Clear();
        Assert.Throws<ArgumentOutOfRangeException>(() => function.InspectSetups());
        secondary.Sequence.Add(new CmuFrequencySetup { FrequencyValue = 1e3 });
        function.InspectSetups();
        function.Sweep.Primary.Sweep.StopValue = 30;
        Assert.Throws<ArgumentOutOfRangeException>(() => function.InspectSetups());

        // SelectData refuses a level monitor that names an SMU.
        function.Monitor.CmuName = "SMU1";
        Assert.Throws<ArgumentOutOfRangeException>(() => function.SelectData(function.CollectData()));
    }

    /// <summary>
    /// Lists the descriptor names in set order, for comparison with expected arrays.
    /// </summary>
    private static string[] Names(DatumDescriptorSet set)
    {
        var names = new string[set.Count];
        for (int i = 0; i < set.Count; i++) { names[i] = set[i].Name; }
        return names;
    }
}
