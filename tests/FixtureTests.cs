/*
 * Tests the gate charge adapter and power fixture controls on a simulated mainframe whose model
 * and units carry those accessories. Presets are rebuilt from the mainframe configuration by
 * ReconstructB1506APreset, either directly or through Reset and RestorePreset when nothing was
 * saved, and are then set up, edited, synced and read back. The adapter tests follow a calibration
 * run from Initialize through each type to SaveAndApply, and check the correction table and the
 * file written into the test's temporary profile. The fixture tests cover input routing, the
 * thermometer, self-test gating of calibration and diagnosis, resending configuration, and presets
 * for high-current and Hx0 mainframes.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using IThermometerControl = Agilent.B1500.Instrumentation.Models.Spa.Functions.IThermometerControl;

[Collection("Global")]
public class FixtureTests
{
    /// <summary>
    /// Built with the fixture model and units so the reconstructed presets find the SMUs that the
    /// adapter and fixture expect.
    /// </summary>
    private SimulatedMainframe mainframe = new SimulatedMainframe(SimulatedMainframe.FixtureModel, SimulatedMainframe.FixtureUnits);
    private SetupContext context;
    private string profile;

    public FixtureTests()
    {
        // The profile path is kept because the calibration test writes its correction file inside
        // it.
        profile = GlobalCollection.UseTemporaryProfile();
        context = new SetupContext(new ControlUnitIO(mainframe));
        Setup.GlobalContext = context;
    }

    private static SmuDescriptor Smu(string name) => new SmuDescriptor(name, null);

    /// <summary>
    /// Builds a context on a fixture-model mainframe with the units given, for checking preset
    /// reconstruction on other configurations.
    /// </summary>
    private static SetupContext Context(params string[] units) => new SetupContext(new ControlUnitIO(new SimulatedMainframe(SimulatedMainframe.FixtureModel, units)));

    [Fact]
    public void GateChargeAdapterIsRebuiltForTheMainframeSetUpSavedAndRestored()
    {
        // No preset has been saved in this profile, so the restore rebuilds one from the
        // mainframe's units.
        GateChargeAdapterPresetManager.Reset();
        GateChargeAdapterPresetManager.RestorePreset();
        GateChargeAdapterControl control = GateChargeAdapterPresetManager.Control;

        // The fourth input follows the current load control SMU; the edit below changes it from 2
        // to 3.
        Assert.Equal(new[] { 1, 7, 5, 2 }, mainframe.AdapterInputs);
        Assert.Equal(0, mainframe.AdapterPath);
        // The capacitance path is written straight to the control unit, so that the port idle
        // below has something to undo.
        context.Cuio.Write(new Ergcp { Path = Ergcp.Paths.Capacitance });
        // Every port idle returns the adapter to the device under test.
        new PortControl(context).Idle();
        Assert.Equal(0, mainframe.AdapterPath);

        // The preserved preset is edited, restored and set up again; only the fourth input
        // changes, from SMU2 to SMU3.
        GateChargeAdapterPreset preset = control.Preserve();
        preset.Configuration.CurrentLoadControl = Smu("SMU3");
        control.Restore(preset);
        control.SetUp();
        Assert.Equal(new[] { 1, 7, 5, 3 }, mainframe.AdapterInputs);
        GateChargeAdapterPresetManager.Sync();
        GateChargeAdapterPresetManager.Terminate();
        // Reading back a default module instance shows that Sync and Terminate stored the edited
        // current load control and the rebuilt UHCU SMU.
        GateChargeAdapterConfiguration stored = ((GateChargeAdapterPrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(GateChargeAdapterPrivatePreset))).Preset.Configuration;
        Assert.Equal("SMU3", stored.CurrentLoadControl.Name);
        Assert.Equal("SMU5", stored.UhcuHcSmu.Name);

        // Without the SMUs set the adapter is not set up, which the restore passes over.
        var bare = new GateChargeAdapterControl(new SetupContext(new ControlUnitIO(new SimulatedMainframe())));
        // The default mainframe lacks the fixture SMUs, so an unconfigured adapter cannot be set
        // up.
        Assert.Throws<InvalidResourceDescriptorException>(() => bare.SetUp());
    }

    [Fact]
    public void GateChargeAdapterIsCalibratedAndItsCorrectionSavedToAFile()
    {
        var control = new GateChargeAdapterControl(context);
        var preset = new GateChargeAdapterPrivatePreset();
        // The preset is rebuilt straight from the configuration, without the manager's restore, so
        // this test has no saved state.
        GateChargeAdapterPresetManager.ReconstructB1506APreset(context.Configuration, preset);
        control.Restore(preset.Preset);
        control.SetUp();
        IGateChargeAdapterCalibration calibration = ((IGateChargeAdapterControl)control).Calibration;

        // Initialize starts a run, and each calibration type then goes through Starting, one
        // Calibration per reference id up to GetCount, and Finishing.
        calibration.Initialize();
        foreach (GateChargeAdapterCalibrationType type in new[] { GateChargeAdapterCalibrationType.Resistance, GateChargeAdapterCalibrationType.Capacitance })
        {
            calibration.Starting(type);
            for (int id = 0; id < calibration.GetCount(type); id++) { calibration.Calibration(type, id); }
            // A port idle during the run leaves the adapter on its references.
            new PortControl(context).Idle();
            // Resistance is calibrated on path 1 and capacitance on path 2, the same indices used
            // for AdapterCorrection below; Finishing returns the adapter to path 0.
            Assert.Equal((int)type + 1, mainframe.AdapterPath);
            calibration.Finishing(type);
            Assert.Equal(0, mainframe.AdapterPath);
        }
        // CreateDirectory also succeeds when the directory already exists, and returns its full
        // path for the file name.
        string file = Path.Combine(Directory.CreateDirectory(profile).FullName, "gca.txt");
        calibration.SaveAndApply(file);

        // The correction is each reference as measured through the adapter's own path.
        double[] resistances = Array.ConvertAll(mainframe.AdapterResistances, r => r + mainframe.AdapterPathResistance);
        double[] capacitances = Array.ConvertAll(mainframe.AdapterCapacitances, c => c + mainframe.AdapterStrayCapacitance);
        Assert.Equal(resistances, mainframe.AdapterCorrection(1));
        Assert.Equal(capacitances, mainframe.AdapterCorrection(2));
        string[] lines = File.ReadAllLines(file);
        // lines[..2] takes the first two lines, a header and then the first resistance entry
        // written as type, id and a round-trip "R" value. Index 5 holds capacitance id 1.
        Assert.Equal(new[] { "B1506A_N1282A", "Resistance,0," + resistances[0].ToString("R") }, lines[..2]);
        Assert.Equal("Capacitance,1," + capacitances[1].ToString("R"), lines[5]);

        // An aborted run is forgotten, so nothing partial is applied.
        calibration.Initialize();
        calibration.Starting(GateChargeAdapterCalibrationType.Resistance);
        calibration.Calibration(GateChargeAdapterCalibrationType.Resistance, 0);
        calibration.Abort();
        // After the abort no run is held, so SaveAndApply throws and the correction applied
        // earlier stays unchanged.
        Assert.Throws<InvalidOperationException>(() => calibration.SaveAndApply(file));
        Assert.Equal(resistances, mainframe.AdapterCorrection(1));
    }

    [Fact]
    public void PowerFixtureIsRebuiltAppliedSelfTestedDiagnosedAndReadsItsThermometer()
    {
        // Reset and RestorePreset with nothing saved rebuild the fixture preset from the mainframe
        // and set it up, which puts the port in the power fixture control mode.
        PowerFixturePresetManager.Reset();
        PowerFixturePresetManager.RestorePreset();
        PowerFixtureControl control = PowerFixturePresetManager.Control;
        IPowerFixtureControl fixture = control;
        IThermometerControl thermometer = control;

        Assert.Equal("Communication Established", fixture.Status);
        Assert.Equal(SimulatedMainframe.PowerFixtureControlMode, mainframe.DigitalPortMode);
        Assert.Equal(new[] { 5, 3, 4 }, mainframe.FixtureInputs("ERPFUHCA"));
        Assert.Equal(new[] { 0, 7, 8 }, mainframe.FixtureInputs("ERPFDA"));
        Assert.Equal(new[] { 1 }, mainframe.FixtureInputs("ERPFGA"));

        // The thermometer channels are enabled on the configurator, and the control reads them as
        // T1 and T2.
        PowerFixture configurator = (PowerFixture)fixture.Configurator;
        configurator.Thermometer.T1Enabled = true;
        mainframe.Temperatures[0] = 31.5;
        double[] temperatures = new double[2];
        // Only T1 is enabled, so the first slot gets the simulated 31.5 and the second stays NaN;
        // Enabled counts channels from 1.
        thermometer.GetTemperature(temperatures, TimeSpan.FromSeconds(1));
        Assert.Equal(31.5, temperatures[0]);
        Assert.True(double.IsNaN(temperatures[1]));
        Assert.True(thermometer.Enabled(1) && !thermometer.Enabled(2));

        // Apply, the self-test and the self-calibration all pass with no fault simulated.
        fixture.Apply();
        fixture.ExecuteSelfTest();
        fixture.ExecuteSelfCalibration();
        mainframe.UhcuFault = true;
        Assert.Throws<PowerFixtureUhcuSelfTestFailedException>(() => fixture.ExecuteSelfTest());
        // A failed self-test blocks calibration and diagnosis until a later one passes.
        Assert.False(fixture.SelfCalibrationExecutable);
        // The failed self-test empties the diagnosis list as well as blocking calibration.
        Assert.Empty(fixture.GetDiagnosables());
        mainframe.UhcuFault = false;
        fixture.ExecuteSelfTest();
        Assert.True(fixture.SelfCalibrationExecutable);

        // With the self-test passing again, three diagnoses are listed, in the order shown.
        IList<PowerFixtureDiagnosis> diagnosables = fixture.GetDiagnosables();
        Assert.Equal(new[] { PowerFixtureDiagnosis.GateDrainSourceShort, PowerFixtureDiagnosis.AuxForceShort, PowerFixtureDiagnosis.AuxSenseShort }, diagnosables);
        // The added simulated fault lets GateDrainSourceShort pass but makes AuxForceShort fail
        // with the mainframe's diagnosis error code.
        mainframe.PowerFixtureFaults.Add(6);
        fixture.Diagnose(PowerFixtureDiagnosis.GateDrainSourceShort);
        GenericSetupException failure = Assert.Throws<GenericSetupException>(() => fixture.Diagnose(PowerFixtureDiagnosis.AuxForceShort));
        Assert.Equal(SimulatedMainframe.PowerFixtureDiagnosisFailed, failure.Code);

        // After a measurement the inputs it changed are sent again, when the switch is set.
        context.Cuio.Write(new Erpfga { Driver = Channel.Decode(2) });
        // The environment variable enables resending, and the finally clears it so later tests do
        // not resend.
        Environment.SetEnvironmentVariable("EE_SYNC_POWER_FIXTURE_CONFIGURATION", "1");
        try { control.SyncAllConfigurators(); }
        finally { Environment.SetEnvironmentVariable("EE_SYNC_POWER_FIXTURE_CONFIGURATION", null); }
        // The stored gate input 1 was sent again, replacing the channel 2 written above.
        Assert.Equal(new[] { 1 }, mainframe.FixtureInputs("ERPFGA"));

        PowerFixturePresetManager.Sync();
        // A fixture whose EEPROM fails is not set up, which the restore passes over.
        mainframe.PowerFixtureEepromCorrupt = true;
        PowerFixturePresetManager.Reset();
        PowerFixturePresetManager.RestorePreset();
        Assert.Equal("Not Detected", fixture.Status);
        Assert.Equal(0, mainframe.DigitalPortMode);
        PowerFixturePresetManager.Terminate();
        // The stored preset keeps auto-detection, T1 and the one-second thermometer interval, and
        // the rebuilt UHCU current SMU is SMU4.
        PowerFixturePreset stored = ((PowerFixturePrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(PowerFixturePrivatePreset))).Preset;
        Assert.True(stored.AutoDetectionEnabled && stored.Thermometer.T1Enabled);
        Assert.Equal("SMU4", stored.Uhcu.ISmu.Name);
        Assert.Equal(TimeSpan.FromSeconds(1), stored.Thermometer.Interval);
    }

    [Fact]
    public void PowerFixtureOnOtherMainframesFailsWithoutFixtureOrUnitsAndListsDiagnosesByUnits()
    {
        // A default mainframe is not the fixture model; the preset is built with only drain and
        // gate set and its other parts passed as null.
        var other = new SimulatedMainframe();
        var drain = new PowerFixtureDrainConfiguration { Enabled = true, HvSmu = Smu("SMU7"), HpSmu = Smu("SMU4") };
        var preset = new PowerFixturePreset(false, null, null, drain, new PowerFixtureGateConfiguration { Enabled = true, Driver = Smu("SMU1") }, null);
        var control = new PowerFixtureControl(new SetupContext(new ControlUnitIO(other)), preset) { Operable = true };
        IPowerFixtureControl fixture = control;
        // Auto-detection fails on this mainframe, yet an operable control still sets up with the
        // drain and gate SMUs given.
        Assert.False(control.TestAutoDetection());
        control.SetUp();
        // The four diagnoses offered follow from the enabled drain and gate units, and no
        // self-test is offered on this mainframe.
        Assert.Equal(new[] { PowerFixtureDiagnosis.KelvinOpen, PowerFixtureDiagnosis.NonKelvinShort, PowerFixtureDiagnosis.KelvinShort, PowerFixtureDiagnosis.GateShort }, fixture.GetDiagnosables());
        Assert.False(fixture.SelfTestExecutable);

        ((IExternalResourceControl)control).AbortCommunication(new PowerFixtureCommunicationException("Lost."));
        Assert.Equal("Communication Lost", fixture.Status);
        Assert.True(((IExternalResourceControl)control).CommunicationErrorOccurred.WaitOne(0));
        // Once the fixture is unplugged, set-up throws not found and the status becomes Not
        // Detected.
        other.PowerFixtureConnected = false;
        Assert.Throws<PowerFixtureNotFoundException>(() => control.SetUp());
        Assert.Equal("Not Detected", fixture.Status);
        other.PowerFixtureConnected = true;
        // The preset built with a null UHCU still has one to enable; with no UHCU SMUs named,
        // set-up is refused and the port mode is untouched.
        preset.Uhcu.Enabled = true;
        control.Restore(preset);
        Assert.Throws<InvalidResourceDescriptorException>(() => control.SetUp());
        Assert.Equal(0, other.DigitalPortMode);
    }

    [Fact]
    public void PresetsAreRebuiltForHighCurrentAndHx0Mainframes()
    {
        // Without a UHCU the HCSMU takes the high current and the fixture's UHCU is off.
        SetupContext hc = Context("PFSMU", "PFSMU", "HCSMU", "HVSMU", "MPSMU");
        var fixture = new PowerFixturePrivatePreset();
        var adapter = new GateChargeAdapterPrivatePreset();
        PowerFixturePresetManager.ReconstructB1506APreset(hc.Configuration, fixture);
        GateChargeAdapterPresetManager.ReconstructB1506APreset(hc.Configuration, adapter);
        // This unit list counts as an HC mainframe, so the fixture's UHCU stays disabled with no V
        // SMU.
        Assert.True(hc.Configuration.IsAgB1506A_HC());
        Assert.False(fixture.Preset.Uhcu.Enabled);
        Assert.Null(fixture.Preset.Uhcu.VSmu);
        // The HCSMU, third in the list and so SMU3, becomes the adapter's UHCU high-current SMU,
        // and the fixture drain's HP SMU is SMU5.
        Assert.Equal("SMU3", adapter.Preset.Configuration.UhcuHcSmu.Name);
        Assert.Equal("SMU5", fixture.Preset.Drain.HpSmu.Name);

        // With three fixture SMUs the UHCU monitors take the second and third.
        SetupContext hx0 = Context("PFSMU", "PFSMU", "PFSMU", "UHCU500A", "HVSMU");
        fixture = new PowerFixturePrivatePreset();
        adapter = new GateChargeAdapterPrivatePreset();
        PowerFixturePresetManager.ReconstructB1506APreset(hx0.Configuration, fixture);
        GateChargeAdapterPresetManager.ReconstructB1506APreset(hx0.Configuration, adapter);
        // This unit list counts as Hx0 and not HC.
        Assert.True(hx0.Configuration.IsAgB1506A_Hx0() && !hx0.Configuration.IsAgB1506A_HC());
        Assert.Equal(new[] { "SMU2", "SMU3" }, new[] { fixture.Preset.Uhcu.VSmu.Name, fixture.Preset.Uhcu.ISmu.Name });
        // The UHCU500A, fourth in the list, becomes the adapter's high-current SMU as SMU4, and
        // the drain's HP SMU is left unnamed.
        Assert.Equal("SMU4", adapter.Preset.Configuration.UhcuHcSmu.Name);
        Assert.Equal("", fixture.Preset.Drain.HpSmu.Name);
    }
}
