/*
 * Drives an IvtSamplingSetupFunction against a SimulatedMainframe and stores every row its data
 * sinker receives in a shared list. The function reaches the mainframe through a SetupContext
 * built on a ControlUnitIO. Sampling builds the common two-channel setup, and AssertSamples checks
 * each row's index, forced and measured values and time stamp. The tests cover row-by-row and bulk
 * delivery, an abort from another thread, and setups the function refuses. They expect a null row
 * after the last sample.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Stubs;
using Xunit;

public class IvtSamplingTests
{
    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so every test starts with its
    /// own simulated mainframe and an empty rows list.
    /// </summary>
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private ControlUnitIO cuio;
    private SetupContext context;
    private List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

    public IvtSamplingTests()
    {
        // The context is built on the same ControlUnitIO kept in cuio, so a test can set
        // WaitSrqOnSampling on the bus the function uses.
        cuio = new ControlUnitIO(mainframe);
        context = new SetupContext(cuio);
    }

    /// <summary>
    /// Samples 2 V forced on SMU1 into its 1 MOhm load and 1 uA forced on SMU2 into 1 kOhm, 50 ms
    /// after the start; every column selected and one no setup gives.
    /// </summary>
    private IvtSamplingSetupFunction Sampling(int count, double interval)
    {
        var function = new IvtSamplingSetupFunction(context);
        function.Port.Units = new[] { "SMU1", "SMU2" };
        // SMU2 gets a 1 kOhm load while SMU1 keeps the default: 2 V over 1 MOhm gives the 2e-6 A,
        // and 1 uA through 1 kOhm gives the 1e-3 V, that AssertSamples expects.
        mainframe.Loads[2] = 1e3;
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU1", Value = 2, Compliance = 0.1 });
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU2", CurrentForced = true, Value = 1e-6, Compliance = 10 });
        function.Sampling.Hold = 0.05;
        function.Sampling.Interval = interval;
        function.Sampling.SampleCount = count;
        // The "None" descriptor is added to the offered columns, so its column comes last and
        // stays invalid in every row.
        DatumDescriptorSet selection = function.CollectData();
        selection.Add(new DatumDescriptor("None"));
        function.SelectData(selection);
        // Each row is cloned before it is stored, and a null row stays null, because the tests
        // look for the null that follows the last sample.
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });
        return function;
    }

    private static void AssertSamples(IList<IQualifiedDouble[]> samples, int count, double interval)
    {
        Assert.Equal(count, samples.Count);
        for (int i = 0; i < count; i++)
        {
            IQualifiedDouble[] row = samples[i];
            Assert.Equal(i + 1, row[0].Value, 1e-9);
            // Forced values are compared exactly, measured ones within a tolerance.
            Assert.Equal(2, row[1].Value);
            Assert.Equal(2e-6, row[2].Value, 1e-12);
            Assert.Equal(1e-6, row[3].Value);
            Assert.Equal(1e-3, row[4].Value, 1e-9);
            Assert.Equal(0.05 + interval * i, row[5].Value, 1e-9);
            Assert.False(row[6].Validity.Valid);
        }
    }

    [Fact]
    public void TenSamplesGiveTenRowsFollowingTheLoads()
    {
        IvtSamplingSetupFunction function = Sampling(10, 0.01);

        Assert.True(function.Invoke());

        Assert.Equal(new[] { "Index", "SMU1:V", "SMU1:I", "SMU2:I", "SMU2:V", "Time", "None" }, Array.ConvertAll(ToArray(function.GetData()), d => d.Name));
        Assert.Null(rows[10]);
        AssertSamples(rows.GetRange(0, 10), 10, 0.01);
        // After the run neither channel stays connected.
        Assert.False(mainframe.IsConnected(1));
        Assert.False(mainframe.IsConnected(2));
    }

    [Fact]
    public void WithoutASelectionASamplingGivesTheFirstBiasColumnsAndCountsItsPulses()
    {
        var function = new IvtSamplingSetupFunction(context);
        function.Port.Units = new[] { "SMU1" };
        function.Bias.Sequence.Add(new SmuIvBiasSetup { SmuName = "SMU1", Value = 2, Compliance = 0.1 });
        function.Sampling.Interval = 0.02;
        function.Sampling.SampleCount = 10;
        // The 9 intervals between 10 samples 20 ms apart last 0.18 s, which is 18 pulse periods of
        // 10 ms, the lower bound checked below.
        function.Spgu.Period = 0.01;
        function.Spgu.Pulses.Add(new SpguPulseSetup { SpguName = "SPGU9", Width = 0.005, Peak = 5 });
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });

        Assert.True(function.Invoke());

        // Without SelectData only SMU1's voltage and current come back, with no index or time
        // column.
        Assert.Equal(new[] { "SMU1:V", "SMU1:I" }, Array.ConvertAll(ToArray(function.GetData()), d => d.Name));
        Assert.Equal(11, rows.Count);
        Assert.Null(rows[10]);
        Assert.Equal(2e-6, rows[9][1].Value, 1e-12);
        // The pulses ran until the stop written behind the trigger ended them with the sampling.
        Assert.InRange(mainframe.Pulses, 18, 1000);
        Assert.False(mainframe.Pulsing);
    }

    [Fact]
    public void BulkTransferGivesTheSameRows()
    {
        // Samples 1 ms apart come only in bulk; so do all samples when the bus waits for the
        // sampling's end.
        var blocks = new List<IQualifiedDouble[]>();
        foreach (bool waitSrq in new[] { false, true })
        {
            cuio.WaitSrqOnSampling = waitSrq;
            IvtSamplingSetupFunction function = Sampling(10, waitSrq ? 0.01 : 0.001);
            function.SetBulkyDataSinker((block, flushing) =>
            {
                foreach (IQualifiedDouble[] row in block) { blocks.Add((IQualifiedDouble[])row.Clone()); }
                return block.Length;
            });

            Assert.True(function.Invoke());

            AssertSamples(blocks, 10, waitSrq ? 0.01 : 0.001);
            // Even with a bulk sinker, the row sinker still receives the single null row that ends
            // the run.
            Assert.Equal(new IQualifiedDouble[][] { null }, rows);
            Assert.False(mainframe.ExtendedCommandMode);
            // blocks and rows are shared by both passes, so they are emptied before the second
            // pass.
            blocks.Clear();
            rows.Clear();
        }
    }

    [Fact]
    public void AbortEndsASamplingWithFalse()
    {
        // 1000 samples 10 ms apart last about 10 s, which leaves time to abort after the first
        // rows.
        IvtSamplingSetupFunction function = Sampling(1000, 0.01);
        bool? result = null;
        var run = new Thread(() => result = function.Invoke());
        run.Start();

        Assert.True(SpinWait.SpinUntil(() => rows.Count >= 3, 10000));
        function.Abort();
        Assert.True(run.Join(10000));

        Assert.False(result);
        Assert.False(mainframe.Sampling);
        // At least 4 rows: the 3 waited for plus the closing null. At most 100 shows the run
        // stopped long before 1000 samples.
        Assert.InRange(rows.Count, 4, 100);
        Assert.Null(rows[rows.Count - 1]);
        Assert.False(mainframe.IsConnected(1));
    }

    [Fact]
    public void NoBiasAndASetupErrorAreThrown()
    {
        var function = new IvtSamplingSetupFunction(context);
        // Without any bias, both reading the data columns and running throw.
        Assert.Throws<IvtSamplingMonitoringException>(() => function.GetData());
        Assert.Throws<IvtSamplingMonitoringException>(() => function.Invoke());

        // SMU2 is not connected, so the instrument refuses its bias and nothing is sampled.
        function = Sampling(10, 0.01);
        function.Port.Units = new[] { "SMU1" };
        Assert.Throws<GenericSetupException>(() => function.Invoke());
        // A refused run still passes the closing null row to the sinker.
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);
    }

    /// <summary>
    /// Copies the set through its indexer so that Array.ConvertAll can map it to names.
    /// </summary>
    private static DatumDescriptor[] ToArray(DatumDescriptorSet set)
    {
        var items = new DatumDescriptor[set.Count];
        for (int i = 0; i < set.Count; i++) { items[i] = set[i]; }
        return items;
    }
}
