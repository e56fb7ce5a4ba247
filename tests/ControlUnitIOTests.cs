/*
 * Tests ControlUnitIO directly over a simulated mainframe. It covers queued writes, the reentrant
 * lock, error reporting through ErrorOccurred and Setup.ThrowOnError, and buffer clearing. It also
 * covers the UnitConfiguration maps built from the mainframe's units.
 */
using System;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

public class ControlUnitIOTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private ControlUnitIO cuio;

    public ControlUnitIOTests()
    {
        cuio = new ControlUnitIO(mainframe);
    }

    [Fact]
    public void QueuedWritesWaitForTheFlushAndUnflushedOnesAreDropped()
    {
        // While the queue is open a write is held back, so no reply arrives within 50 ms until
        // FlushQueue sends it. After CloseQueue an unflushed write is dropped, and the flush sends
        // nothing.
        cuio.OpenQueue();
        cuio.Write(new DiagQ { Item = DiagQ.Items.TriggerIO });
        Assert.Throws<TimeoutException>(() => cuio.ReadAsString(50));
        cuio.FlushQueue();
        Assert.Equal("0", cuio.ReadAsString(50));

        cuio.Write(new DiagQ { Item = DiagQ.Items.DigitalIO });
        cuio.CloseQueue();
        cuio.FlushQueue();
        Assert.Throws<TimeoutException>(() => cuio.ReadAsString(50));
    }

    [Fact]
    public void LockIsReentrantAndKeepsOtherThreadsOutUntilReleased()
    {
        IDisposable outer = cuio.LockContext();
        // Locking again on the owning thread succeeds, and disposing that inner lock leaves the
        // outer lock held, so another thread times out after 50 ms.
        cuio.LockContext().Dispose();
        Exception refused = null;
        var other = new Thread(() =>
        {
            try { cuio.LockContext(TimeSpan.FromMilliseconds(50)); }
            catch (Exception e) { refused = e; }
        });
        other.Start();
        other.Join();
        Assert.IsType<TimeoutException>(refused);

        outer.Dispose();
        // A second Dispose of the same lock does no harm, and the lock is then free for another
        // thread.
        outer.Dispose();
        var later = new Thread(() => cuio.LockContext(TimeSpan.FromMilliseconds(50)).Dispose());
        later.Start();
        Assert.True(later.Join(5000));
    }

    [Fact]
    public void RefusedCommandRaisesErrorOccurredAndThrowsUnlessMasked()
    {
        var context = new SetupContext(cuio);
        int raised = 0;
        cuio.ErrorOccurred += (s, e) => raised++;

        // The mainframe refuses item 9 with ParameterOutOfRange and raises ErrorOccurred once.
        // Listing that code in the mask passed to ThrowOnError keeps it from throwing.
        cuio.Write(new DiagQ { Item = (DiagQ.Items)9 });
        Assert.Equal(1, raised);
        Setup.ThrowOnError(context, new[] { new ErrorCode(SimulatedMainframe.ParameterOutOfRange) });

        cuio.Write(new DiagQ { Item = (DiagQ.Items)9 });
        var e = Assert.Throws<GenericSetupException>(() => Setup.ThrowOnError(context, null));
        Assert.Equal(SimulatedMainframe.ParameterOutOfRange, e.Code);
        // Once thrown, the error is cleared, so a second check without a mask passes.
        Setup.ThrowOnError(context, null);
    }

    [Fact]
    public void ClearBufferDropsAnUnreadReply()
    {
        cuio.Write(new DiagQ { Item = DiagQ.Items.TriggerIO });
        cuio.ClearBuffer();
        Assert.Throws<TimeoutException>(() => cuio.ReadAsString(50));
        Assert.True(cuio.WaitForIssue(TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public void ConfigurationNamesUnitsByKindAndMaskedSlotsLeaveTheMap()
    {
        // Slot 2 is empty. Names combine the unit kind with the slot number, so slots 1, 3 and 4
        // become SMU1, CMU3 and SMU4.
        var configuration = new UnitConfiguration(new ControlUnitIO(new SimulatedMainframe("MF", "HRSMU", null, "MFCMU", "MPSMU")));
        var descriptors = configuration.MasklessMap.GetResourceDescriptors();

        Assert.Equal(new[] { "SMU1", "CMU3", "SMU4" }, new[] { descriptors[0].Name, descriptors[1].Name, descriptors[2].Name });
        Assert.Equal("MPSMU", configuration.Map[descriptors[2]].Model);

        // Masking slot 4 removes it from Map but not from MasklessMap, which still supplies the
        // slot used to unmask it.
        configuration.Mask(new ModuleSlot(4));
        Assert.Equal(2, configuration.Map.GetResourceDescriptors().Count);
        Assert.Throws<ArgumentOutOfRangeException>(() => configuration.Map[descriptors[2]]);
        configuration.Unmask((Slot)configuration.MasklessMap[descriptors[2]].Slot);
        Assert.Equal(3, configuration.Map.GetResourceDescriptors().Count);
    }
}
