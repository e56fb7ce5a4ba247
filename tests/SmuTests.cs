/*
 * Tests SMU zero cancel, port idling, SMU output setting limits and dual HCSMU pairing against a
 * SimulatedMainframe reached through a SetupContext over ControlUnitIO. xUnit builds a new class
 * instance for each fact, so every test gets its own simulated instrument and context, and steers
 * the answers by setting Leakages, Loads or Online beforehand. A zero cancel run is started with
 * Measure and is only complete once StateChanged fires. After that the test reads the measured
 * offsets and Applied flags, and ThrowRuntimeException raises any error the run recorded.
 * DualSmuTests sit in the "Global" collection because they set Setup.GlobalContext and save
 * presets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Stubs;
using Xunit;

public class SmuZeroCancelTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;

    public SmuZeroCancelTests()
    {
        // The abort test replaces this context with one built over a tap, before any zero cancel
        // is created.
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    /// <summary>
    /// Searches a ToArray snapshot by target name and throws KeyNotFoundException on no match, so a
    /// wrong name fails the test instead of yielding null.
    /// </summary>
    private ISmuZeroCancelItem Item(SmuZeroCancel zeroCancel, string name)
    {
        foreach (ISmuZeroCancelItem item in zeroCancel.ToArray())
        {
            if (item.Target.Name == name) { return item; }
        }
        throw new KeyNotFoundException(name);
    }

    /// <summary>
    /// Subjects every item at its first integration time, then starts one run and waits up to 30 s
    /// for its end signal. Measure must report true for the test to go on.
    /// </summary>
    private SmuZeroCancel MeasureAll()
    {
        var zeroCancel = new SmuZeroCancel(context);
        foreach (ISmuZeroCancelItem item in zeroCancel.ToArray())
        {
            item.Subjected = true;
            item.IntegTime = item.IntegTimes[0];
        }
        Assert.True(zeroCancel.Measure());
        Assert.True(zeroCancel.StateChanged.WaitOne(30000));
        return zeroCancel;
    }

    [Fact]
    public void MeasuresAndAppliesTheOffsetOfEverySmuKind()
    {
        // The index is the channel, so SMU2 leaks 5 pA. The assertions below expect this to pass
        // the 1 nA range limit and fail the 100 pA one.
        mainframe.Leakages[2] = 5e-12;
        SmuZeroCancel zeroCancel = MeasureAll();
        // Each next run may start as soon as the last has signalled its end.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(zeroCancel.Measure());
            Assert.True(zeroCancel.StateChanged.WaitOne(30000));
        }
        // This returns normally only if none of the four runs recorded an error.
        zeroCancel.ThrowRuntimeException();

        // One item per SMU of the default simulated mainframe.
        Assert.Equal(7, zeroCancel.Count);
        var asHr = (IAsHrSmuIOffsetCancelItem)Item(zeroCancel, "SMU1");
        // The tolerance is 1e-16 A, a hundredth of a picoampere.
        Assert.Equal(SimulatedMainframe.DefaultLeakage, asHr.Offset1pARange.Value, 1e-16);
        Assert.Equal(SimulatedMainframe.DefaultLeakage, asHr.Offset1nARange.Value, 1e-16);
        Assert.True(asHr.Applied);
        // Each SMU kind has its own item interface, and each is read here through its 1 nA range
        // offset.
        Assert.Equal(SimulatedMainframe.DefaultLeakage, ((IMpSmuIOffsetCancelItem)Item(zeroCancel, "SMU3")).Offset1nARange.Value, 1e-16);
        Assert.Equal(SimulatedMainframe.DefaultLeakage, ((IHpSmuIOffsetCancelItem)Item(zeroCancel, "SMU4")).Offset1nARange.Value, 1e-16);
        Assert.Equal(SimulatedMainframe.DefaultLeakage, ((IHvSmuIOffsetCancelItem)Item(zeroCancel, "SMU7")).Offset1nARange.Value, 1e-16);
        // After a full run, SMU5's item reports no applied correction.
        Assert.False(Item(zeroCancel, "SMU5").Applied);

        // The leaky HRSMU is within the 1 nA range limit but out of the 100 pA one, which cuts
        // the correction off below 1 nA.
        var hr = (IHrSmuIOffsetCancelItem)Item(zeroCancel, "SMU2");
        Assert.Equal("", hr.Offset1nARange.Validity.Description);
        Assert.Equal("Out of Limit", hr.Offset100pARange.Validity.Description);
        // MasklessMap resolves the item's target to the Smu model, whose IOffsetInfo holds what
        // the run stored. The PLC count is 1 from IntegTimes[0], the 1 nA data is present, and the
        // 100 pA data stays Empty because that range was out of limit.
        var smu = (Smu)context.Configuration.MasklessMap[(IResourceDescriptor)hr.Target];
        Assert.Equal(1, smu.IOffsetInfo.IntegPlcCount);
        Assert.NotEqual(DataFmt1XBin8B.Empty, smu.IOffsetInfo.Im1nARange);
        Assert.Equal(DataFmt1XBin8B.Empty, smu.IOffsetInfo.Im100pARange);
        // The run ends with every port idled.
        Assert.False(mainframe.IsConnected(1));
    }

    [Fact]
    public void ItemsOmitApplyAndClearTheirCorrection()
    {
        SmuZeroCancel zeroCancel = MeasureAll();
        ISmuZeroCancelItem item = Item(zeroCancel, "SMU3");

        // Omit and Apply toggle the correction while the measured data is kept.
        item.Omit();
        Assert.False(item.Applied);
        item.Apply();
        Assert.True(item.Applied);
        // Clearing by target drops the measured data too, so the offset reads NaN afterwards.
        zeroCancel.Clear(item.Target);
        Assert.False(item.Applied);
        Assert.True(double.IsNaN(((IMpSmuIOffsetCancelItem)item).Offset1nARange.Value));
        // Without data Apply removes the correction rather than applying any.
        item.Apply();
        Assert.False(item.Applied);
    }

    [Fact]
    public void OverflowIsNotAppliedAndAMaskedUnitFails()
    {
        // 2 nA on SMU3 overflows its 1 nA range. The offset stays NaN, gets a non-empty validity
        // text and is not applied.
        mainframe.Leakages[3] = 2e-9;
        SmuZeroCancel zeroCancel = MeasureAll();
        var mp = (IMpSmuIOffsetCancelItem)Item(zeroCancel, "SMU3");

        Assert.True(double.IsNaN(mp.Offset1nARange.Value));
        Assert.NotEqual("", mp.Offset1nARange.Validity.Description);
        Assert.False(mp.Applied);

        // Masking slot 3 marks SMU3's item Failed and removes it from the available items, 7 down
        // to 6.
        context.Configuration.Mask(new ModuleSlot(3));
        Assert.True(mp.Failed);
        Assert.Equal(6, zeroCancel.GetAvailableItems().Length);
    }

    [Fact]
    public void AppliedOffsetsCorrectSweptCurrentsUntilCleared()
    {
        // 1 to 5 V into 1 TOhm: 1 to 5 pA plus the leakage. SMU1 reads them on the 10 pA range,
        // the medium-power SMU3 on its lowest, the 1 nA range.
        Action<int, double> expect = (channel, leakage) =>
        {
            string smu = "SMU" + channel;
            mainframe.Loads[channel] = 1e12;
            var sweep = new IvSweepSetupFunction(context);
            sweep.Port.Units = new[] { smu };
            SmuPrimarySweepSetup primary = sweep.Sweep.Primary.Sweep;
            primary.SmuName = smu;
            primary.Start = 1;
            primary.Stop = 5;
            primary.Count = 5;
            primary.Compliance = 1e-6;
            var currents = new List<double>();
            // Column 1 of each row is the current. The null row that ends the data is skipped.
            sweep.SetDataSinker(row => { if (row != null) { currents.Add(row[1].Value); } return 1; });
            sweep.SelectData(sweep.CollectData());
            Assert.True(sweep.Invoke());
            Assert.Equal(5, currents.Count);
            // For the first step, 1 V / 1e12 Ohm is 1e-12 A plus the leakage, with the leakage 0
            // once the offset is applied.
            for (int i = 0; i < 5; i++) { Assert.Equal((i + 1) / 1e12 + leakage, currents[i], 1e-16); }
        };

        expect(1, SimulatedMainframe.DefaultLeakage);
        expect(3, SimulatedMainframe.DefaultLeakage);
        // After the offsets are measured and applied, both SMUs read the bare load current.
        SmuZeroCancel zeroCancel = MeasureAll();
        expect(1, 0);
        expect(3, 0);
        // Clearing item 0 brings SMU1's leakage back, so the first item targets SMU1.
        zeroCancel.Clear(zeroCancel[0].Target);
        expect(1, SimulatedMainframe.DefaultLeakage);
    }

    [Fact]
    public void ErrorOnTheRunIsThrownOnceAfterwards()
    {
        // Only the first item is subjected. With the instrument offline, the run fails on its own
        // thread, yet Measure still reports true and StateChanged still fires.
        var zeroCancel = new SmuZeroCancel(context);
        zeroCancel[0].Subjected = true;
        mainframe.Online = false;

        Assert.True(zeroCancel.Measure());
        Assert.True(zeroCancel.StateChanged.WaitOne(30000));
        mainframe.Online = true;
        // The first call raises the recorded error and the second returns, so the error is handed
        // out once.
        Assert.Throws<OfflineOperationException>(() => zeroCancel.ThrowRuntimeException());
        zeroCancel.ThrowRuntimeException();
    }

    [Fact]
    public void AnAbortEndsAnItemsSetUpAtTheRangeItStopped()
    {
        // TI is counted and left unanswered.
        int unanswered = 0;
        // Every message other than TI passes through to the mainframe. The context is rebuilt over
        // the tap so that the item below talks through it.
        context = new SetupContext(new ControlUnitIO(new CommunicatorTap(mainframe, message =>
        {
            if (!message.StartsWith("TI ")) { return true; }
            unanswered++;
            return false;
        })));
        // The cast to the concrete item reaches SetUp and Abort. SetUp runs on a background thread
        // so that a hang cannot keep the test process alive.
        var item = (SmuZeroCancelItem)new SmuZeroCancel(context)[0];
        var run = new Thread(item.SetUp) { IsBackground = true };
        run.Start();

        // Abort is sent while the one TI is outstanding. The Join shows SetUp returned, and a
        // count still of 1 shows no further TI was sent after the abort.
        Assert.True(SpinWait.SpinUntil(() => unanswered == 1, 10000));
        item.Abort();
        Assert.True(run.Join(10000));
        Assert.Equal(1, unanswered);
    }
}

public class PortControlTests
{
    [Fact]
    public void IdleDampsRetainedPortsAndDisconnectsAll()
    {
        var mainframe = new SimulatedMainframe();
        var context = new SetupContext(new ControlUnitIO(mainframe));
        // Channels 2 and 3 are connected, and only port 2 is then retained.
        context.Cuio.Write(new Cnx { Channels = new ChannelCollection(new[] { Channel.Decode(2), Channel.Decode(3) }) });
        context.Configuration.Ports[Channel.Decode(2)].Retain();

        // Idle empties Retention and disconnects both ports, the retained one included.
        new PortControl(context).Idle();

        Assert.Equal(0, context.Retention.Count);
        Assert.False(mainframe.IsConnected(2));
        Assert.False(mainframe.IsConnected(3));
    }
}

public class SmuOutputSettingLimitsControlTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;

    public SmuOutputSettingLimitsControlTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
    }

    [Fact]
    public void AppliedLimitsAreQueriedBack()
    {
        var control = new SmuOutputSettingLimitsControl(context);
        // Limits are chosen from the lists the control exposes.
        control.VoltageSettingLimit = control.VoltageSettingLimits[3];
        control.CurrentSettingLimit = control.CurrentSettingLimits[2];
        control.Apply();

        // A second control over the same context reads back what the first applied, so the values
        // come from the instrument.
        var other = new SmuOutputSettingLimitsControl(context);
        other.Query();
        Assert.Equal(control.VoltageSettingLimits[3].Value, other.VoltageSettingLimit.Value);
        Assert.Equal(control.CurrentSettingLimits[2].Value, other.CurrentSettingLimit.Value);

        // A query waiting for the control unit holds nothing an apply under its lock needs.
        var apply = new Thread(() =>
        {
            // This thread holds the control unit lock, and the Query started on another thread
            // waits on it. After 200 ms, Apply from the lock holder must still finish, and the
            // Join within 10 s shows it did.
            using (context.Cuio.LockContext())
            {
                new Thread(control.Query) { IsBackground = true }.Start();
                Thread.Sleep(200);
                control.Apply();
            }
        }) { IsBackground = true };
        apply.Start();
        Assert.True(apply.Join(10000));
    }

    [Fact]
    public void RefusedLimitThrowsAndOfflineIsIgnored()
    {
        var control = new SmuOutputSettingLimitsControl(context);
        // The instrument refuses -1, so Apply throws GenericSetupException.
        control.VoltageSettingLimit = new Agilent.B1500.DataModels.QualifiedDouble(-1);

        Assert.Throws<GenericSetupException>(() => control.Apply());
        // Offline, Query and Apply both return without throwing.
        mainframe.Online = false;
        control.Query();
        control.Apply();
    }
}

[Collection("Global")]
public class DualSmuTests
{
    [Fact]
    public void StoredPairingIsSetAndReadBack()
    {
        GlobalCollection.UseTemporaryProfile();
        var mainframe = new SimulatedMainframe();
        var context = new SetupContext(new ControlUnitIO(mainframe));
        Setup.GlobalContext = context;
        // The saved preset pairs master SMU5 with slave SMU6.
        new DualSmuPrivatePreset { DualHcSmus = new[] { new DualSmuPreset { Enabled = true, Master = 5, Slave = 6 } } }.Save();

        // Reset, Sync and Restore, in this order, bring the saved pairing onto the instrument,
        // which the PCH query then reports as "5,6".
        DualSmuPresetManager.Reset();
        DualSmuPresetManager.Sync();
        DualSmuPresetManager.Restore();

        Assert.Equal("5,6", context.Cuio.QueryAsString(new PchQ()));
        var map = context.Configuration.MasklessMap;
        // The pair appears as one DualHcSmu under SMU5, and SMU6 no longer resolves.
        Assert.IsType<DualHcSmu>(map[new ResourceDescriptor("SMU5")]);
        Assert.Throws<ArgumentOutOfRangeException>(() => map[new ResourceDescriptor("SMU6")]);
        Assert.True(((IDualSmuConfigurationControl)DualSmuPresetManager.Control).Operable);

        // A pairing the instrument refuses is not taken; the model follows the instrument.
        DualSmuPresetManager.Control.Sync(new List<DualSmuPreset> { new DualSmuPreset { Enabled = true, Master = 5, Slave = 7 } });
        Assert.Throws<GenericSetupException>(() => DualSmuPresetManager.Control.SetUp());
        Assert.Equal("0", context.Cuio.QueryAsString(new PchQ()));
        Assert.False(DualSmuPresetManager.Control.GetDualHcSmuPresets()[0].Enabled);
        DualSmuPresetManager.Terminate();
    }
}
