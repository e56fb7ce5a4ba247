/*
 * Exercises the HVCE and UHVE expander controls against a SimulatedMainframe. The checks cover
 * detection and restore through the static preset managers, the SMU inputs and paths that set-up
 * writes, self-tests and diagnoses, and what communication errors do to status and activity. Each
 * test gets a fresh mainframe and SetupContext from the constructor, and installs the context as
 * Setup.GlobalContext so the static managers act on that test's mainframe. Manager calls run in
 * the order Reset, RestorePreset, then Control. Sync and Terminate come before the stored preset
 * is read back with CreateDefaultModuleInstance.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Stubs;
using Xunit;
using IExternalResourceControl = Agilent.B1500.Instrumentation.Models.Spa.Functions.IExternalResourceControl;

/// <summary>
/// xUnit does not run tests of one collection in parallel, which these tests rely on because they
/// share Setup.GlobalContext, the profile and the static preset managers.
/// </summary>
[Collection("Global")]
public class ExpanderTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with an untouched simulated
    /// mainframe and context.
    /// </summary>
    public ExpanderTests()
    {
        GlobalCollection.UseTemporaryProfile();
        // The context must be installed globally before any preset manager call, because the
        // managers read Setup.GlobalContext rather than taking a context.
        context = new SetupContext(new ControlUnitIO(mainframe));
        Setup.GlobalContext = context;
    }

    private static SmuDescriptor Smu(string name) => new SmuDescriptor(name, null);

    /// <summary>
    /// Builds a preset with the HVCU enabled on the named SMU and routed through the Hvcu path; the
    /// first constructor flag is left false.
    /// </summary>
    private static HvcePreset Hvce(string hvSmu) =>
        new HvcePreset(false, new HvcuConfiguration { Enabled = true, HvSmu = Smu(hvSmu) }, new HvceRouteConfiguration { Path = Erhvcr.Paths.Hvcu });

    private static UhvePreset Uhve(string vSmu, string iSmu) =>
        new UhvePreset(false, new UhvuConfiguration { Enabled = true, VSmu = Smu(vSmu), ISmu = Smu(iSmu) });

    [Fact]
    public void HvceIsDetectedSetUpSelfTestedSavedAndRestored()
    {
        // A saved preset must exist before Reset and RestorePreset, since the restore reads it
        // back.
        new HvcePrivatePreset { Preset = Hvce("SMU7") }.Save();
        // An instrument left in HVCE control asks for the set-up, whatever was saved.
        mainframe.DigitalPortMode = SimulatedMainframe.HvceControlMode;

        HvcePresetManager.Reset();
        HvcePresetManager.RestorePreset();
        HvceControl control = HvcePresetManager.Control;
        IHvceControl hvce = control;
        IExternalResourceControl resource = control;

        Assert.True(resource.Active);
        Assert.Equal("Communication Established", hvce.Status);
        // The second input is the number of the SMU named in the preset, 7 for SMU7.
        Assert.Equal(new[] { 10, 7 }, mainframe.HvceInputs);
        Assert.Equal(2, mainframe.HvcePath);
        int changes = 0;
        // The handler is attached after the restore, so only the Apply below is counted, and it
        // must raise ActiveChanged exactly once.
        resource.ActiveChanged += delegate { changes++; };
        hvce.Apply();
        Assert.Equal(1, changes);
        Assert.True(hvce.SelfTestExecutable);
        hvce.ExecuteSelfTest();
        // With the simulated HVCU fault set, the next self-test must fail with the HVCU-specific
        // exception rather than pass.
        mainframe.HvcuFault = true;
        Assert.Throws<HvceHvcuSelfTestFailedException>(() => hvce.ExecuteSelfTest());

        // A lost expander is reported once; the saved auto-detection sets it up again later.
        resource.AbortCommunication(new HvceCommunicationException("Lost."));
        Assert.Equal("Communication Lost", hvce.Status);
        Assert.False(hvce.SelfTestExecutable);
        // WaitOne(0) tests the handle without blocking, so it only passes if the abort has already
        // signalled it.
        Assert.True(resource.CommunicationErrorOccurred.WaitOne(0));
        hvce.AutoDetectionEnabled = true;
        HvcePresetManager.Sync();
        // The control mode is cleared, so the restore below can only activate the expander through
        // the auto-detection saved by Sync.
        mainframe.DigitalPortMode = 0;
        HvcePresetManager.Reset();
        HvcePresetManager.RestorePreset();
        Assert.True(resource.Active);
        HvcePresetManager.Terminate();
        Assert.False(control.Operable);
        // The preset is read back as a fresh default module instance to show that Sync and
        // Terminate persisted the auto-detection flag and the HVCU route.
        HvcePreset stored = ((HvcePrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(HvcePrivatePreset))).Preset;
        Assert.True(stored.AutoDetectionEnabled);
        Assert.Equal("SMU7", stored.Hvcu.HvSmu.Name);
        Assert.Equal(Erhvcr.Paths.Hvcu, stored.Route.Path);
    }

    [Fact]
    public void HvceSetUpFailsWithoutExpanderOrUnitsAndOnlyItsOwnErrorsDisconnect()
    {
        // A directly built control starts not operable, so auto-detection reports false and SetUp
        // leaves the port mode at 0.
        var control = new HvceControl(context, Hvce("SMU7"));
        IHvceControl hvce = control;
        IExternalResourceControl resource = control;
        Assert.False(control.TestAutoDetection());
        control.SetUp();
        Assert.Equal(0, mainframe.DigitalPortMode);

        control.Operable = true;
        mainframe.HvceConnected = false;
        Assert.Throws<HvceNotFoundException>(() => control.SetUp());
        Assert.Equal("Not Detected", hvce.Status);
        mainframe.HvceConnected = true;
        // SMU10 is not one of this mainframe's units, so set-up is refused before any control mode
        // is written.
        control.Restore(Hvce("SMU10"));
        Assert.Throws<InvalidResourceDescriptorException>(() => control.SetUp());
        Assert.Equal(0, mainframe.DigitalPortMode);

        control.Restore(Hvce("SMU7"));
        control.SetUp();
        // A communication error from another accessory leaves the expander active, while a
        // mainframe reset deactivates it.
        resource.AbortCommunication(new ExternalResourceCommunicationException("Another accessory."));
        Assert.True(resource.Active);
        resource.AbortCommunication(new MainFrameResetException("Reset."));
        Assert.False(resource.Active);
        // A disabled expander leaves its control mode.
        control.Restore(new HvcePreset());
        control.SetUp();
        Assert.Equal(0, mainframe.DigitalPortMode);
        Assert.Equal(new[] { 0, 0 }, mainframe.HvceInputs);

        // Without an installed HVCU there is no self-test and no set-up.
        var bare = new SetupContext(new ControlUnitIO(new SimulatedMainframe("Mainframe", "HRSMU", "HVSMU")));
        // This mainframe has no HVCU among its three units, so the SMU2 preset cannot be set up
        // and no self-test is offered.
        var without = new HvceControl(bare, Hvce("SMU2")) { Operable = true };
        Assert.Throws<InvalidResourceDescriptorException>(() => without.SetUp());
        Assert.False(((IHvceControl)without).SelfTestExecutable);
    }

    [Fact]
    public void UhveIsDetectedSetUpDiagnosedSavedAndRestored()
    {
        UhvePreset preset = Uhve("SMU3", "SMU2");
        preset.AutoDetectionEnabled = true;
        new UhvePrivatePreset { Preset = preset }.Save();

        UhvePresetManager.Reset();
        UhvePresetManager.RestorePreset();
        UhveControl control = UhvePresetManager.Control;
        IUhveControl uhve = control;

        Assert.Equal("Communication Established", uhve.Status);
        Assert.Equal(new[] { 3, 2 }, mainframe.UhveInputs);
        uhve.Apply();
        Assert.True(uhve.Diagnosable);
        // Each of the four diagnoses passes while no UHVE fault is simulated.
        foreach (UhveDiagnosis diagnosis in new[] { UhveDiagnosis.HighVoltageDisable, UhveDiagnosis.HighVoltageEnable, UhveDiagnosis.InterlockOpen, UhveDiagnosis.Output })
        {
            uhve.Diagnose(diagnosis);
        }
        mainframe.UhveFault = true;
        // A simulated fault surfaces as a GenericSetupException carrying the mainframe's diagnosis
        // error code.
        GenericSetupException failure = Assert.Throws<GenericSetupException>(() => uhve.Diagnose(UhveDiagnosis.Output));
        Assert.Equal(SimulatedMainframe.UhveDiagnosisFailed, failure.Code);

        UhvePresetManager.Sync();
        // An expander no longer cabled is not found, which the restore passes over.
        mainframe.UhveConnected = false;
        UhvePresetManager.Reset();
        UhvePresetManager.RestorePreset();
        Assert.Equal("Not Detected", uhve.Status);
        Assert.False(uhve.Diagnosable);
        UhvePresetManager.Terminate();
        UhvePreset stored = ((UhvePrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(UhvePrivatePreset))).Preset;
        Assert.True(stored.Uhvu.Enabled);
        Assert.Equal("SMU3", stored.Uhvu.VSmu.Name);
        Assert.Equal("SMU2", stored.Uhvu.ISmu.Name);
    }

    [Fact]
    public void UhveIsDiagnosableOnlyConnectedWithBothSmusAndOperable()
    {
        // The I SMU is left unnamed, so the preset lacks one of the two SMUs that diagnosis needs.
        var control = new UhveControl(context, Uhve("SMU3", ""));
        IUhveControl uhve = control;
        IExternalResourceControl resource = control;
        // The UHVE control mode alone makes auto-detection succeed, even before the control is
        // operable.
        mainframe.DigitalPortMode = SimulatedMainframe.UhveControlMode;
        Assert.True(control.TestAutoDetection());
        // Not operable: nothing is set up or diagnosed.
        uhve.Apply();
        uhve.Diagnose(UhveDiagnosis.Output);
        Assert.Equal("Not Detected", uhve.Status);

        control.Operable = true;
        // Once the control is operable, the unnamed I SMU is refused at set-up; naming SMU2 lets
        // set-up pass and makes diagnosis available.
        Assert.Throws<InvalidResourceDescriptorException>(() => control.SetUp());
        control.Restore(Uhve("SMU3", "SMU2"));
        control.SetUp();
        Assert.True(uhve.Diagnosable);
        // A UHVE communication error marks the link lost, withdraws diagnosis and signals the
        // error handle.
        resource.AbortCommunication(new UhveCommunicationException("Lost."));
        Assert.Equal("Communication Lost", uhve.Status);
        Assert.False(uhve.Diagnosable);
        Assert.True(resource.CommunicationErrorOccurred.WaitOne(0));
    }
}
