using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;

// A run syncs the power fixture through its manager, whose control keeps the global context it
// was made on.
[Collection("Global")]
public class VersatileTests : IDisposable
{
    /// <summary>
    /// The tests expect this sweep to give 11 points, with point i forcing 0.1 * i.
    /// </summary>
    private const string Sweep = "WV 1,1,0,0,1,11,0.1";

    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;
    /// <summary>
    /// Filled by the sinker set in Procedure: one copy per data row, then a null once the rows end.
    /// </summary>
    private List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

    public VersatileTests()
    {
        // A test that needs a different bus assigns context again before calling Procedure,
        // because Procedure reads this field only when it is called.
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    /// <summary>
    /// Drops the power fixture control a run made, so that the next test using it gets one on its
    /// own context.
    /// </summary>
    public void Dispose() => typeof(PowerFixturePresetManager).GetField("control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    /// <summary>
    /// SMU1 and SMU2 connected, the steps given in order.
    /// </summary>
    private VersatileSetupFunction Procedure(params IInstruction[] instructions)
    {
        var function = new VersatileSetupFunction(context);
        function.Port.Units = new[] { "SMU1", "SMU2" };
        foreach (IInstruction instruction in instructions) { function.Procedure.Sequence.Add(new CommandSetup { Instruction = instruction }); }
        // Stores a clone of each row, or null as it comes. The tests expect 11 sweep rows followed
        // by one null, so 12 entries.
        function.SetDataSinker(row => { rows.Add(row == null ? null : (IQualifiedDouble[])row.Clone()); return 1; });
        // This name comes back as TestSetupName on every setup exception checked below.
        function.SetTestSetupNameQuery(() => "Setup A");
        return function;
    }

    /// <summary>
    /// Program is 0 unless given; the tests pass 1 and 2 to record commands into program memory.
    /// </summary>
    private static VersatileCommand Command(string text, int program = 0) => new VersatileCommand { Text = text, Program = program };

    [Fact]
    public void ProcedureForcesMeasuresAndReadsRowsFromTheLoads()
    {
        // Channel 2 gets a 1 kOhm load, and channel 1 keeps SimulatedMainframe.DefaultLoad.
        mainframe.Loads[2] = 1e3;
        VersatileSetupFunction function = Procedure(Command("DI 2,0,0.001,10"), Command("DI 2,0,0.002,10"), new VersatileCompletionWait(),
            Command("MM 2,1,2"), Command(Sweep), Command("XE"), new VersatileDataBufferReader());
        // The second force is skipped.
        function.Procedure.Sequence[1].Enabled = false;
        // The "None" descriptor added here goes after the collected ones and reads back as NaN in
        // column 5.
        DatumDescriptorSet selection = function.CollectData();
        selection.Add(new DatumDescriptor("None"));
        function.SelectData(selection);

        Assert.True(function.Invoke());

        var names = new List<string>();
        DatumDescriptorSet data = function.GetData();
        for (int i = 0; i < data.Count; i++) { names.Add(data[i].Name); }
        // For each unit, voltage then current, in the order of Port.Units, then Index and the
        // added descriptor.
        Assert.Equal(new[] { "SMU1:V", "SMU1:I", "SMU2:V", "SMU2:I", "Index", "None" }, names);
        Assert.Equal(12, rows.Count);
        Assert.Null(rows[11]);
        for (int i = 0; i < 11; i++)
        {
            // SMU1 forces the sweep and measures its current, SMU2 its voltage: 1 mA into 1 kOhm.
            Assert.False(rows[i][0].Validity.Valid);
            // Channel 1 has the default load, so point i reads 0.1 * i / DefaultLoad.
            Assert.Equal(0.1 * i / SimulatedMainframe.DefaultLoad, rows[i][1].Value, 1e-12);
            // The enabled force is 0.001 A, and 0.001 A × 1000 Ohm = 1 V. The disabled 0.002 A
            // step would have given 2 V.
            Assert.Equal(1, rows[i][2].Value, 1e-9);
            Assert.False(rows[i][3].Validity.Valid);
            Assert.Equal(i, rows[i][4].Value);
            Assert.True(double.IsNaN(rows[i][5].Value));
        }
        // The outputs went down and the ports are idle.
        Assert.False(mainframe.IsConnected(1) || mainframe.IsConnected(2));
    }

    [Fact]
    public void ProgramMemoryRecordsCommandsUntilAnIssuedOneAndDoRunsThem()
    {
        // Steps 0 to 4 are MM, the sweep recorded as program 1, DO 1, XE and the reader.
        VersatileSetupFunction function = Procedure(Command("MM 2,1"), Command(Sweep, 1), Command("DO 1"), Command("XE"), new VersatileDataBufferReader());
        function.SelectData(function.CollectData());

        // Without DO the recorded sweep is not set up, so the instrument refuses XE.
        function.Procedure.Sequence[2].Enabled = false;
        VersatileGenericSetupException refused = Assert.Throws<VersatileGenericSetupException>(() => function.Invoke());
        Assert.Equal("Setup A", refused.TestSetupName);
        // Index is one-based: XE sits at position 3, so it is reported as 4.
        Assert.Equal(4, refused.Index);
        Assert.Equal("XE", refused.Instruction);
        Assert.Equal(SimulatedMainframe.ParameterOutOfRange, refused.Error.Code);

        rows.Clear();
        function.Procedure.Sequence[2].Enabled = true;
        Assert.True(function.Invoke());
        Assert.Equal(12, rows.Count);
        // SMU1's current at the second sweep point, 0.1 V forced.
        Assert.Equal(1e-7, rows[1][1].Value, 1e-12);

        // A procedure may not end while it records.
        function.Procedure.Sequence.Add(new CommandSetup { Instruction = Command("DV 1,0,1", 2) });
        Assert.Throws<InvalidOperationException>(() => function.Invoke());
    }

    [Fact]
    public void RejectedCommandsAndStoppedMeasurementsRaiseTheirExceptions()
    {
        // XYZ is disabled, so XYZ 2 is the first command refused and DV 1,0,0 is never sent.
        VersatileSetupFunction function = Procedure(Command("DV 1,0,1"), Command("XYZ"), Command("XYZ 2"), Command("DV 1,0,0"));
        function.Procedure.Sequence[1].Enabled = false;
        VersatileGenericSetupException refused = Assert.Throws<VersatileGenericSetupException>(() => function.Invoke());
        // Disabled steps still count: XYZ 2 is at zero-based position 2, so it is reported as 3.
        Assert.Equal(3, refused.Index);
        Assert.Equal("XYZ 2", refused.Instruction);
        Assert.Equal(SimulatedMainframe.UndefinedCommand, refused.Error.Code);

        function = Procedure(Command("MM 2,1"), Command(Sweep), Command("XE"), new VersatileDataBufferReader());
        // Each measurement fault code must raise its own exception type, with that code in
        // Error.Code.
        var stops = new Dictionary<int, Type>
        {
            { 227, typeof(VersatileSweepAbortedException) },
            { 242, typeof(VersatileQscvAbortedException) },
            { 632, typeof(VersatileSearchAbortedException) },
            { 660, typeof(VersatileSamplingAbortedException) },
        };
        foreach (KeyValuePair<int, Type> stop in stops)
        {
            // The same function runs once for each fault, so each run meets only the code set
            // here.
            mainframe.MeasurementFault = stop.Key;
            Exception stopped = Record.Exception(() => function.Invoke());
            Assert.IsType(stop.Value, stopped);
            Assert.Equal("Setup A", ((VersatileSetupException)stopped).TestSetupName);
            Assert.Equal(stop.Key, ((VersatileSetupException)stopped).Error.Code);
        }
    }

    [Fact]
    public void CompletionWaitHoldsTheNextCommandUntilTheSweepEnds()
    {
        // Notes whether the stand-in was still sweeping when the DV was written; null until it is.
        bool? sweepingWhenDvWritten = null;
        context = new SetupContext(new ControlUnitIO(new CommunicatorTap(mainframe, message =>
        {
            if (message.Contains("DV ")) { sweepingWhenDvWritten = mainframe.Sweeping; }
            return true;
        })));
        VersatileSetupFunction function = Procedure(Command("MM 2,1"), Command(Sweep), Command("XE"), new VersatileCompletionWait(),
            Command("DV 2,0,5"), new VersatileDataBufferReader());
        function.SelectData(function.CollectData());
        // The sweep takes 300 ms, long enough that a DV sent without waiting would land mid-sweep.
        mainframe.SweepTime = TimeSpan.FromMilliseconds(300);
        var run = new Thread(() => function.Invoke());
        run.Start();

        // A sweep has started, so the run thread has reached XE.
        Assert.True(SpinWait.SpinUntil(() => mainframe.Sweeping, 10000));
        Assert.True(run.Join(10000));
        Assert.Equal(12, rows.Count);
        // Assert.False fails on null as well, so this also proves the DV was written.
        Assert.False(sweepingWhenDvWritten);
    }

    [Fact]
    public void AbortWhileReadingEndsTheRunWithFalse()
    {
        VersatileSetupFunction function = Procedure(Command("MM 2,1"), Command(Sweep), Command("XE"), new VersatileDataBufferReader());
        // The sweep runs for five minutes, so it is still going when Abort is called. The 10 s
        // join then shows that the abort ended the run.
        mainframe.SweepTime = TimeSpan.FromMinutes(5);
        bool? result = null;
        var run = new Thread(() => result = function.Invoke());
        run.Start();

        Assert.True(SpinWait.SpinUntil(() => mainframe.Sweeping, 10000));
        function.Abort();
        Assert.True(run.Join(10000));

        Assert.False(result);
        Assert.False(mainframe.Sweeping);
        // No data row came before the abort, so only the closing null was sunk.
        Assert.Equal(new IQualifiedDouble[][] { null }, rows);
    }
}

/// <summary>
/// Hands each message written to a test's filter, and on to the stand-in when the filter passes it.
/// </summary>
public class CommunicatorTap : Agilent.B1500.Instrumentation.Bus.ServiceInterface.ICommunicator
{
    private SimulatedMainframe mainframe;
    private Func<string, bool> pass;

    public CommunicatorTap(SimulatedMainframe mainframe, Func<string, bool> pass)
    {
        this.mainframe = mainframe;
        this.pass = pass;
    }

    public bool Online => mainframe.Online;

    public void Write(string message)
    {
        if (pass(message)) { mainframe.Write(message); }
    }

    public string ReadLine(int timeout) => mainframe.ReadLine(timeout);

    public byte[] ReadBytes(int count, int timeout) => mainframe.ReadBytes(count, timeout);

    public int ReadStatusByte() => mainframe.ReadStatusByte();
}
