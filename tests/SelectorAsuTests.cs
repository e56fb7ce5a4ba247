/*
 * Checks the selector and ASU preset managers against a SimulatedMainframe, mostly with a new
 * temporary profile folder. All three classes are in the Global collection because they set the
 * process-wide Setup.GlobalContext. Presets are saved, then a static manager is reset and restored
 * or synced. Each test then reads the mainframe's selector inputs, LED, paths or ASU paths and the
 * context's port configuration. The AgN1258A tests follow Active through setup, lost communication
 * and auto-detection. The switching test checks paths per channel, and the ASU tests restore
 * switching by serial and read mounting per unit.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Stubs;
using Xunit;

[Collection("Global")]
public class AgN1258ASelectorTests
{
    [Fact]
    public void SelectorIsDetectedSetUpSavedAndRestored()
    {
        // A fresh profile folder means only the presets saved in this test are found.
        GlobalCollection.UseTemporaryProfile();
        var mainframe = new SimulatedMainframe();
        var context = new SetupContext(new ControlUnitIO(mainframe));
        // Points the process-wide context at this test's mainframe before any preset manager runs.
        Setup.GlobalContext = context;
        var selector = new AgN1258ASelectorPreset { Enabled = true, Smu = "SMU3", HvSmu = "SMU7", HcSmu = "SMU5" };
        // The preset is saved before the manager restores it, with SMU3 as the plain input, SMU7
        // as HV and SMU5 as HC.
        new AgN1258ASelectorSetPrivatePreset { Preset = new AgN1258ASelectorSetPreset(false, new[] { selector }) }.Save();
        // Channels 3 and 7 are connected first, so the checks below show that setting up the
        // selector disconnects them.
        context.Cuio.Write(new Cnx { Channels = new ChannelCollection(new[] { Channel.Decode(3), Channel.Decode(7) }) });
        // An instrument left in selector control asks for the set-up, whatever was saved.
        mainframe.DigitalPortMode = SimulatedMainframe.SelectorControlMode;

        AgN1258ASelectorSetPresetManager.Reset();
        AgN1258ASelectorSetPresetManager.RestoreSelectorPreset();
        AgN1258ASelectorSetControl control = AgN1258ASelectorSetPresetManager.Control;

        Assert.True(control.Active);
        // The inputs come back as HV, HC, then plain SMU: 7, 5, 3.
        Assert.Equal(new[] { 7, 5, 3 }, mainframe.SelectorInputs);
        Assert.True(mainframe.SelectorLed);
        // The output port idles with the HV SMU input behind it, which is subordinate.
        Assert.False(mainframe.IsConnected(3));
        Assert.False(mainframe.IsConnected(7));
        SelectorPortWrapperCollector collector = context.Configuration.Accessory.SelectorPortMapProvider.Create();
        // Channel 3's port is wrapped as the selector's port; channel 5, the HC input, counts as
        // subordinate, and channel 3 does not.
        Assert.IsType<AgN1258ASelectorPort>(collector.Wrap(context.Configuration.Ports[Channel.Decode(3)]));
        Assert.True(collector.IsSubordinate(context.Configuration.Ports[Channel.Decode(5)]));
        Assert.False(collector.IsSubordinate(context.Configuration.Ports[Channel.Decode(3)]));

        // The saved auto-detection sets a lost selector up again on an instrument in digital I/O mode.
        int changes = 0;
        // Counts ActiveChanged events: one when communication is lost and one when the selector is
        // set up again, which gives the 2 checked below.
        control.ActiveChanged += delegate { changes++; };
        control.AutoDetection = true;
        // Sync saves the preset with auto-detection on, which the later Reset and
        // RestoreSelectorPreset read back.
        AgN1258ASelectorSetPresetManager.Sync();
        control.AbortCommunication(new AgN1258ACommunicationException("Lost."));
        Assert.False(control.Active);
        Assert.True(control.CommunicationErrorOccurred.WaitOne(0));
        // Losing communication also removes the selector from the port map provider.
        Assert.Null(context.Configuration.Accessory.SelectorPortMapProvider.AgN1258A);
        mainframe.DigitalPortMode = 0;
        AgN1258ASelectorSetPresetManager.Reset();
        AgN1258ASelectorSetPresetManager.RestoreSelectorPreset();
        Assert.True(control.Active);
        Assert.Equal(2, changes);
        // After Terminate the control is no longer operable.
        AgN1258ASelectorSetPresetManager.Terminate();
        Assert.False(control.Operable);
    }

    [Fact]
    public void SetUpNeedsAnOperableEnabledAndConnectedSelector()
    {
        var mainframe = new SimulatedMainframe();
        var context = new SetupContext(new ControlUnitIO(mainframe));
        var preset = new AgN1258ASelectorSetPreset(false, new[] { new AgN1258ASelectorPreset { Enabled = true, Smu = "SMU3" } });
        // The control is built directly, without the preset manager or the global context.
        var control = new AgN1258ASelectorSetControl(context, preset);
        // A control that is not yet Operable fails auto-detection, and its SetUp leaves the
        // digital port mode at 0.
        Assert.False(control.TestAutoDetection());
        control.SetUp();
        Assert.Equal(0, mainframe.DigitalPortMode);

        control.Operable = true;
        mainframe.SelectorConnected = false;
        // Once the control is operable, a disconnected selector throws
        // AgN1258ASelectorNotFoundException and leaves the control inactive.
        Assert.Throws<AgN1258ASelectorNotFoundException>(() => control.SetUp());
        Assert.False(control.Active);
        mainframe.SelectorConnected = true;
        // A CMU name where an SMU is expected is refused as an invalid resource descriptor.
        control.Restore(new AgN1258ASelectorSetPreset(false, new[] { new AgN1258ASelectorPreset { Enabled = true, Smu = "CMU8" } }));
        Assert.Throws<InvalidResourceDescriptorException>(() => control.SetUp());

        control.Restore(preset);
        // With the accessory LED switch off, Run sets the selector up but leaves its LED dark.
        context.Configuration.Accessory.LedSwitch = Switch.Off;
        control.Run();
        Assert.True(control.Active);
        Assert.False(mainframe.SelectorLed);
        // Only the selector's own failures and a mainframe reset take it down.
        control.AbortCommunication(new ExternalResourceCommunicationException("Another accessory."));
        Assert.True(control.Active);
        control.AbortCommunication(new MainFrameResetException("Reset."));
        Assert.False(control.Active);

        // Without an enabled selector the port leaves selector control and auto-detection is off.
        control.Restore(new AgN1258ASelectorSetPreset());
        control.AutoDetection = true;
        control.SetUp();
        Assert.False(control.AutoDetection);
        Assert.Equal(0, mainframe.DigitalPortMode);
        // All three selector inputs are cleared.
        Assert.Equal(new[] { 0, 0, 0 }, mainframe.SelectorInputs);
    }
}

[Collection("Global")]
public class SelectorSwitchingTests
{
    [Fact]
    public void StoredSwitchingIsSetUpAndSavedBack()
    {
        GlobalCollection.UseTemporaryProfile();
        var mainframe = new SimulatedMainframe();
        Setup.GlobalContext = new SetupContext(new ControlUnitIO(mainframe));
        // Channel 1 routes SMU1 with the IdleAtLimit mode, and channel 2 routes no unit.
        new SelectorPreset
        {
            Enabled = true,
            ItemsIO = new[]
            {
                new SelectorPresetItem { Channel = 1, Unit = "SMU1", SwitchingMode = SelectorPresetItem.SwitchingModes.IdleAtLimit },
                new SelectorPresetItem { Channel = 2, Unit = "none" },
            },
        }.Save();
        new SelectorPresetManager();

        SelectorPresetManager.RestoreSelectorPreset();
        // Channel 1 gets path 2, and channel 2, which has no unit, gets path 0.
        Assert.Equal(new[] { 2, 0 }, mainframe.SelectorPaths);
        SelectorSwitching switching = SelectorPresetManager.SelectorSwitching;
        // switching is indexed from 0, so switching[1] is channel 2, while the saved preset's
        // indexer takes the channel number: saved[1] is channel 1 and saved[2] is channel 2.
        Assert.IsType<VoidResourceDescriptor>(switching[1].Unit);

        switching[1].Unit = SmuDescriptor.Parse("SMU2");
        SelectorPresetManager.Sync();
        // The saved preset is read back from the profile as a fresh default instance.
        var saved = (SelectorPreset)FunctionModule.CreateDefaultModuleInstance(typeof(SelectorPreset));
        Assert.Equal(SelectorPresetItem.SwitchingModes.IdleAtLimit, saved[1].SwitchingMode);
        Assert.Equal("SMU2", saved[2].Unit);

        // After Reset, syncing twice still keeps the saved switching, with Enabled and channel 2's
        // SMU2 intact.
        SelectorPresetManager.Reset();
        SelectorPresetManager.Sync();
        SelectorPresetManager.Sync();
        saved = (SelectorPreset)FunctionModule.CreateDefaultModuleInstance(typeof(SelectorPreset));
        Assert.True(saved.Enabled);
        Assert.Equal("SMU2", saved[2].Unit);
        SelectorPresetManager.RestoreSelectorPreset();
        // Restoring now routes channel 2 as well, so its path goes from 0 to 1.
        Assert.Equal(new[] { 2, 1 }, mainframe.SelectorPaths);
        // Offline, restoring and terminating are only required not to throw.
        mainframe.Online = false;
        SelectorPresetManager.RestoreSelectorPreset();
        SelectorPresetManager.Terminate();
    }
}

[Collection("Global")]
public class AsuTests
{
    [Fact]
    public void AsuSwitchedToAuxIsSavedResetAndRestoredBySerial()
    {
        GlobalCollection.UseTemporaryProfile();
        var mainframe = new SimulatedMainframe();
        var context = new SetupContext(new ControlUnitIO(mainframe));
        Setup.GlobalContext = context;
        // The stale preset names a serial that no mounted ASU has.
        var stale = new AsuPreset();
        stale.Add(new AsuPresetItem("SN999999", AsuPresetItem.SwitchingModes.AuxBased));
        stale.Save();

        AsuPresetManager.Reset();
        AsuPresetManager.Sync();
        AsuMounting mounting = AsuPresetManager.AsuMounting;
        AsuMountingItem asu = mounting.FindByAsuSerial("SN000001");
        // The simulated mainframe mounts one ASU, SN000001. No saved entry matches it, so it
        // starts with the MountingSet options and SmuFixed selected.
        Assert.Equal(1, mounting.MountedCount);
        Assert.Equal(AsuMountingItem.SwitchingOption.MountingSet, asu.AsuSwitchings);
        Assert.Equal(AsuMountingItem.SwitchingOption.SmuFixed, asu.AsuSwitching);

        // Setting AuxBased switches at once: ASU path 1 on channel 1 and an AuxBasedAsuPort in the
        // configuration.
        asu.AsuSwitching = AsuMountingItem.SwitchingOption.AuxBased;
        Assert.Equal(1, mainframe.AsuPath(1));
        Assert.IsType<AuxBasedAsuPort>(context.Configuration.Ports[Channel.Decode(1)]);
        // Saving keeps only the serials mounted now.
        AsuPresetManager.Sync();
        // Only SN000001 remains; SN999999 is dropped.
        Assert.Equal(1, AsuPresetManager.AsuPreset.Count);

        asu.AsuSwitching = AsuMountingItem.SwitchingOption.SmuFixed;
        // Switching back to SmuFixed sets the path to 0, and restoring the saved preset after
        // Reset brings AuxBased back by serial.
        Assert.Equal(0, mainframe.AsuPath(1));
        AsuPresetManager.Reset();
        AsuPresetManager.RestoreAsuPreset();
        Assert.Equal(1, mainframe.AsuPath(1));
        Assert.Equal(AsuMountingItem.SwitchingOption.AuxBased, asu.AsuSwitching);
        AsuPresetManager.Terminate();
    }

    [Fact]
    public void UnitsWithoutAnAsuOfferNoSwitchingAndOfflineNothingIsRead()
    {
        var mainframe = new SimulatedMainframe();
        // The HRSMU in slot 2 recorded an ASU that is no longer mounted.
        mainframe.AsuSerials[2] = "SN000009";
        var context = new SetupContext(new ControlUnitIO(mainframe));
        // Built directly on the context, without AsuPresetManager.
        var mounting = new AsuMounting(context);

        Assert.Equal(10, mounting.Count);
        Assert.Equal(1, mounting.UnmountedCount);
        // mounting is indexed from 0, so mounting[1] is the slot-2 unit. It can take an ASU but
        // has none, so its serial is empty and it offers the UnmountingSet options with None
        // selected.
        AsuMountingItem hr = mounting[1];
        Assert.True(hr.AsuMountable);
        Assert.False(hr.AsuMounted);
        Assert.Equal("", hr.AsuSerial);
        Assert.Equal(AsuMountingItem.SwitchingOption.UnmountingSet, hr.AsuSwitchings);
        Assert.Equal(AsuMountingItem.SwitchingOption.None, hr.AsuSwitching);
        // The unit at index 3 cannot take an ASU.
        Assert.False(mounting[3].AsuMountable);
        // A descriptor outside the offered options throws ArgumentException.
        Assert.Throws<ArgumentException>(() => mounting[0].AsuSwitching = new Descriptor("X"));

        mainframe.Online = false;
        // Offline, no serial is read and no options are offered.
        AsuMountingItem offline = new AsuMounting(context)[0];
        Assert.Equal("", offline.AsuSerial);
        Assert.Equal(0, offline.AsuSwitchings.Count);
        // The assignment does not take effect offline, and the value reads back as SmuFixed.
        offline.AsuSwitching = AsuMountingItem.SwitchingOption.AuxBased;
        Assert.Equal(AsuMountingItem.SwitchingOption.SmuFixed, offline.AsuSwitching);
    }
}
