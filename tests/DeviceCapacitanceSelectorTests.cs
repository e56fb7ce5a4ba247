/*
 * Tests the device capacitance selector control on a simulated mainframe. Preset builds a CMA
 * configuration with the given CMU input plus SMU7 and SMU3, and Apply makes an operable control
 * from it and applies it. The tests cover the preset manager's restore, save and reconstruct steps
 * on the global context, and status and bias delay as the path changes. They also cover set-up
 * failures, lost communication, and calibration sessions whose lookup tables go to and from files
 * in a temporary folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Stubs;
using Xunit;
using SFn = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SFnSvcIf = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.CmaPath;
using RefType = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.CmaCalibrationReferenceType;

/// <summary>
/// The Global collection keeps these tests apart from the others that replace Setup.GlobalContext
/// and the preset manager's static state.
/// </summary>
[Collection("Global")]
public class DeviceCapacitanceSelectorTests
{
    private static readonly RouteEntry Route01 = new RouteEntry(CMhl.HplKplHpr, ACgs.GndSw, Bias.HplLpr, Guard.Guard1);
    private static readonly RouteEntry Route0D = new RouteEntry(CMhl.HplKplHpr, ACgs.HcKc, Bias.HplLpr, Guard.Guard1);

    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SetupContext context;
    /// <summary>
    /// The folder comes from the temporary profile and is created by the constructor, because the
    /// calibration tests write table files into it.
    /// </summary>
    private string folder = GlobalCollection.UseTemporaryProfile();

    public DeviceCapacitanceSelectorTests()
    {
        context = new SetupContext(new ControlUnitIO(mainframe));
        Directory.CreateDirectory(folder);
    }

    private static DeviceCapacitanceSelectorPreset Preset(string cmu, string file = "")
    {
        var cma = new CmaConfiguration { Enabled = true, MfCmuIO = cmu, HvSmuIO = "SMU7", SmuIO = "SMU3" };
        return new DeviceCapacitanceSelectorPreset(false, cma, new CmaCalibrationConfiguration { CalibrationFile = file });
    }

    private DeviceCapacitanceSelectorControl Apply(DeviceCapacitanceSelectorPreset preset)
    {
        // Operable is set at creation because a control that is not operable refuses
        // auto-detection and returns −1 from ApplyCorrection, as the set-up failure test shows.
        var control = new DeviceCapacitanceSelectorControl(context, preset) { Operable = true };
        ((IDeviceCapacitanceSelectorControl)control).Apply();
        return control;
    }

    [Fact]
    public void PresetIsReconstructedRestoredAndSaved()
    {
        Setup.GlobalContext = new SetupContext(new ControlUnitIO(mainframe = new SimulatedMainframe("B1506A", SimulatedMainframe.DefaultUnits)));
        DeviceCapacitanceSelectorPresetManager.Reset();
        // Restoring on a mainframe with the default units brings the control up: it becomes active
        // and communicating, the digital port enters CMA control mode and the CMA units are set to
        // 8, 7 and 3.
        DeviceCapacitanceSelectorPresetManager.RestorePreset();
        IDeviceCapacitanceSelectorControl control = DeviceCapacitanceSelectorPresetManager.Control;

        Assert.True(((SFn.IExternalResourceControl)control).Active);
        Assert.Equal("Communication Established", control.Status);
        Assert.Equal(SimulatedMainframe.CmaControlMode, mainframe.DigitalPortMode);
        Assert.Equal(new[] { 8, 7, 3 }, mainframe.CmaUnits);
        // After Sync, the default module instance read next holds the preset with auto-detection
        // on and the three inputs named.
        DeviceCapacitanceSelectorPresetManager.Sync();
        var saved = (DeviceCapacitanceSelectorPrivatePreset)FunctionModule.CreateDefaultModuleInstance(typeof(DeviceCapacitanceSelectorPrivatePreset));
        Assert.True(saved.Preset.AutoDetectionEnabled);
        Assert.Equal(new[] { "CMU8", "SMU7", "SMU3" }, new[] { saved.Preset.Cma.MfCmuIO, saved.Preset.Cma.HvSmuIO, saved.Preset.Cma.SmuIO });
        // After Terminate the manager's control is no longer operable.
        DeviceCapacitanceSelectorPresetManager.Terminate();
        Assert.False(DeviceCapacitanceSelectorPresetManager.Control.Operable);

        // A B1506A without a CMU frees the CMU input; other mainframes keep what was stored.
        Setup.GlobalContext = new SetupContext(new ControlUnitIO(new SimulatedMainframe("B1506A", "HVSMU", "MPSMU")));
        // On a mainframe of the same model holding only an HVSMU and an MPSMU, reconstruction
        // clears the CMU input and moves the SMU inputs to SMU1 and SMU2.
        DeviceCapacitanceSelectorPresetManager.ReconstructPreset(saved);
        Assert.Equal(new[] { "", "SMU1", "SMU2" }, new[] { saved.Preset.Cma.MfCmuIO, saved.Preset.Cma.HvSmuIO, saved.Preset.Cma.SmuIO });
        saved.Preset.AutoDetectionEnabled = false;
        Setup.GlobalContext = context;
        // Under the test's own context, the stored auto-detection setting, now off, is kept.
        Assert.False(DeviceCapacitanceSelectorPresetManager.ReconstructPreset(saved).Preset.AutoDetectionEnabled);
    }

    [Fact]
    public void ControlIsAppliedDiagnosedAndReturnsToItsDefaultPath()
    {
        // An applied control reports communication, passes auto-detection and sets the CMA units
        // to 8, 7 and 3.
        DeviceCapacitanceSelectorControl control = Apply(Preset("CMU8"));
        IDeviceCapacitanceSelectorControl dcs = control;
        Assert.Equal("Communication Established", dcs.Status);
        Assert.True(control.TestAutoDetection());
        Assert.Equal(new[] { 8, 7, 3 }, mainframe.CmaUnits);
        // No calibration table has been applied yet.
        Assert.Equal(-2, dcs.ApplyCorrection());

        Assert.True(dcs.Diagnosable);
        dcs.Diagnose(DeviceCapacitanceSelectorDiagnosis.SelfTest);
        // With CmaFault set, the self-test diagnosis throws GenericSetupException carrying
        // CmaDiagnosisFailed.
        mainframe.CmaFault = true;
        var failed = Assert.Throws<GenericSetupException>(() => dcs.Diagnose(DeviceCapacitanceSelectorDiagnosis.SelfTest));
        Assert.Equal(SimulatedMainframe.CmaDiagnosisFailed, failed.Code);

        // The bias delay follows the path; an idle brings the default path back unless it is off.
        control.SetDefaultPathEnabled(false);
        // With the default path off, the bias delay follows the Ercmaio path written: 0.5 with the
        // Disconnect AC option and 0.05 with Connect. Idle leaves the path as it is.
        context.Cuio.Write(new Ercmaio(Ercmaio.CmhlOption.HcKc, Ercmaio.AcgsOption.Disconnect, Ercmaio.BiasOption.HcKc, Ercmaio.CorrOption.None));
        Assert.Equal(0.5, dcs.GetBiasDelay());
        context.Cuio.Write(new Ercmaio(Ercmaio.CmhlOption.HcKc, Ercmaio.AcgsOption.Connect, Ercmaio.BiasOption.HcKc, Ercmaio.CorrOption.None));
        new PortControl(context).Idle();
        Assert.Equal(0.05, dcs.GetBiasDelay());
        control.SetDefaultPathEnabled(true);
        // With the default path on, Idle returns every CmaPath entry to 0 and the bias delay to 0.
        new PortControl(context).Idle();
        Assert.Equal(new int[4], mainframe.CmaPath);
        Assert.Equal(0.0, dcs.GetBiasDelay());
    }

    [Fact]
    public void SetUpFailuresAndLostCommunicationSettleTheStatus()
    {
        var control = new DeviceCapacitanceSelectorControl(context, Preset("CMU8"));
        IDeviceCapacitanceSelectorControl dcs = control;
        // A control that is not yet operable refuses auto-detection, returns −1 from
        // ApplyCorrection, gives a zero bias delay and is not diagnosable.
        Assert.False(control.TestAutoDetection());
        Assert.Equal(-1, dcs.ApplyCorrection());
        Assert.Equal(0.0, dcs.GetBiasDelay());
        Assert.False(dcs.Diagnosable);

        control.Operable = true;
        mainframe.CmaConnected = false;
        // Set-up without a connected selector throws DeviceCapacitanceSelectorNotFoundException,
        // reports Not Detected and leaves the digital port mode at 0.
        Assert.Throws<DeviceCapacitanceSelectorNotFoundException>(() => control.SetUp());
        Assert.Equal("Not Detected", dcs.Status);
        Assert.Equal(0, mainframe.DigitalPortMode);

        // A unit the configuration lacks leaves its input free and is reported once connected.
        mainframe.CmaConnected = true;
        control.Restore(Preset("CMU2"));
        // CMU2 is not in the configuration, so set-up throws InvalidResourceDescriptorException
        // yet still establishes communication. The CMU entry is left at 0 while SMU7 and SMU3 are
        // set.
        Assert.Throws<InvalidResourceDescriptorException>(() => control.SetUp());
        Assert.Equal("Communication Established", dcs.Status);
        Assert.Equal(new[] { 0, 7, 3 }, mainframe.CmaUnits);

        // Only the selector's own failures and a mainframe reset take it down.
        ((SFn.IExternalResourceControl)control).AbortCommunication(new ExternalResourceCommunicationException("Another accessory."));
        Assert.Equal("Communication Established", dcs.Status);
        ((SFn.IExternalResourceControl)control).AbortCommunication(new DeviceCapacitanceSelectorCommunicationException("Lost."));
        Assert.Equal("Communication Lost", dcs.Status);
        // WaitOne(0) checks, without blocking, that the communication error event was set.
        Assert.True(((SFnSvcIf.IExternalResourceControl)control).CommunicationErrorOccurred.WaitOne(0));

        // Without CMA the port leaves CMA control.
        control.Restore(new DeviceCapacitanceSelectorPreset());
        control.SetUp();
        Assert.Equal("Not Detected", dcs.Status);
        Assert.Equal(0, mainframe.DigitalPortMode);
    }

    [Fact]
    public void TwoPathsAreCalibratedSavedAppliedAndReadBack()
    {
        // The stored table holds only the values of the standards.
        string stored = Path.Combine(folder, "stored.txt");
        // The reference holds open, short and load values, and its open and short values reappear
        // in the standards sent to CMU8 during the session.
        var reference = new CmaCalibrationReferenceEntry(new Complex(1e-9, 2e-14), new Complex(0.01, 1e-9), new Complex());
        CmaCalibrationTableIO.Export(new LookupTableBuilder(reference).Build(), stored);
        DeviceCapacitanceSelectorControl control = Apply(Preset("CMU8", stored));
        control.SetDefaultPathEnabled(false);
        IDeviceCapacitanceSelectorControl dcs = control;
        IDeviceCapacitanceSelectorCalibration calibration = dcs.Calibration;
        SimulatedMainframe.CmuChannel cmu = mainframe.Cmus[8];

        // The selector offers 21 paths. Initialize clears the CMA units for the session, and paths
        // 0 and 4 are each measured open and then short.
        Assert.Equal(21, calibration.PathCount);
        calibration.Initialize();
        Assert.Equal(new[] { 0, 0, 0 }, mainframe.CmaUnits);
        foreach (int path in new[] { 0, 4 })
        {
            calibration.Calibration(DeviceCapacitanceSelectorCalibrationType.AtFixedOpen, path);
            calibration.Calibration(DeviceCapacitanceSelectorCalibrationType.AtFixedShort, path);
        }
        // The first session already measures against the stored standards.
        Assert.Equal(new double[] { 100, 2e-14, 1e-9 }, cmu.Standards[0]);
        Assert.Equal(new double[] { 400, 1e-9, 0.01 }, cmu.Standards[1]);
        string saved = Path.Combine(folder, "saved.txt");
        calibration.SaveAndApply(saved);
        // SaveAndApply writes the table to the file, and Finishing sets the CMA units back to 8, 7
        // and 3.
        calibration.Finishing();
        Assert.Equal(new[] { 8, 7, 3 }, mainframe.CmaUnits);

        CmaCalibrationLookupTable table = CmaCalibrationTableIO.Import(saved);
        // The saved table holds 43 routes, and point 68 is at 1 MHz, where ω ≈ 6.28e6. Route01's
        // expected open imaginary part there is ω·5e-12·1.4 ≈ 4.40e-5 and its short one is
        // ω·1e-7·1.4 ≈ 0.880. Route0D's short imaginary part is ω·1e-7·1.7 ≈ 1.07.
        Assert.Equal(43, table.Items.Count);
        Assert.Equal(reference.Short, table.Reference.Short);
        DataEntry point = table.Items[Route01][68];
        double omega = 2 * Math.PI * 1e6;
        Assert.Equal(1e6, point.Frequency);
        Assert.Equal(omega * 5e-12 * 1.4, point[RefType.Open].Imaginary, 1e-8);
        Assert.Equal(0.14, point[RefType.Short].Real, 1e-9);
        Assert.Equal(omega * 1e-7 * 1.4, point[RefType.Short].Imaginary, 1e-9);
        Assert.Equal(omega * 1e-7 * 1.7, table.Items[Route0D][68][RefType.Short].Imaginary, 1e-9);
        // A linked route takes the data of its path; a path not calibrated keeps the standards.
        Assert.Equal(table.Items[Route0D][68][RefType.Short], table.Items[new RouteEntry(CMhl.HplKplHpr, ACgs.HplKpl, Bias.HclLpr, Guard.Guard1)][68][RefType.Short]);
        Assert.Equal(reference.Open, table.Items[new RouteEntry(CMhl.HplKplHpr, ACgs.GndSw, Bias.HplLpr, Guard.Guard2)][0][RefType.Open]);

        // The applied table corrects the CMU for the path that is set.
        context.Cuio.Write(new Ercmagrd(Ercmagrd.GuardOption.Guard1));
        // The guard and path written here match Route01, so ApplyCorrection returns 0 and sends
        // that route's 69 points, with column 4 of point 68 carrying the short imaginary part.
        context.Cuio.Write(new Ercmaio(Ercmaio.CmhlOption.HplKplHpr, Ercmaio.AcgsOption.GndSw, Ercmaio.BiasOption.HplLpr, Ercmaio.CorrOption.None));
        Assert.Equal(0, dcs.ApplyCorrection());
        Assert.Equal(69, cmu.Points.Count);
        Assert.Equal(point[RefType.Short].Imaginary, cmu.Points[68][4]);
        // Only the open and short corrections are switched on; the load correction stays off.
        Assert.Equal(new[] { true, true, false }, cmu.Corrections);

        // The next session reads the saved table back: only the path measured again changes.
        mainframe.CmaPathInductance = 2e-7;
        calibration.Initialize();
        calibration.Calibration(DeviceCapacitanceSelectorCalibrationType.AtFixedShort, 0);
        calibration.SaveAndApply(saved);
        CmaCalibrationLookupTable again = CmaCalibrationTableIO.Import(saved);
        Assert.Equal(2 * point[RefType.Short].Imaginary, again.Items[Route01][68][RefType.Short].Imaginary, 1e-9);
        Assert.Equal(point[RefType.Open], again.Items[Route01][68][RefType.Open]);
        Assert.Equal(table.Items[Route0D][0][RefType.Short], again.Items[Route0D][0][RefType.Short]);
    }

    [Fact]
    public void AnAbortedPathKeepsItsDataAndUnknownTypesAreRefused()
    {
        DeviceCapacitanceSelectorControl control = Apply(Preset("CMU8"));
        control.SetDefaultPathEnabled(false);
        IDeviceCapacitanceSelectorCalibration calibration = ((IDeviceCapacitanceSelectorControl)control).Calibration;
        calibration.Initialize();
        // A calibration type outside the known ones is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => calibration.Calibration((DeviceCapacitanceSelectorCalibrationType)2, 0));

        mainframe.CmuHold = true;
        // The held run is started on a task so that the test thread can wait until the CMU run is
        // held and then abort it. The task must then finish within 10 seconds.
        Task run = Task.Run(() => calibration.Calibration(DeviceCapacitanceSelectorCalibrationType.AtFixedOpen, 0));
        Assert.True(SpinWait.SpinUntil(() => mainframe.CmuRunHeld, 10000));
        calibration.Abort();
        Assert.True(run.Wait(10000));
        string file = Path.Combine(folder, "aborted.txt");
        calibration.SaveAndApply(file);
        // After the aborted run, Route01's open value at point 0 is the default Complex.
        Assert.Equal(new Complex(), CmaCalibrationTableIO.Import(file).Items[Route01][0][RefType.Open]);

        // A failed path is measured again with adaptive phase compensation.
        mainframe.CmuHold = false;
        mainframe.CmuFault = true;
        calibration.Calibration(DeviceCapacitanceSelectorCalibrationType.AtFixedOpen, 0);
        // After the faulty run, the test expects phase compensation mode 2 on CMU8.
        Assert.Equal(2, mainframe.Cmus[8].PhaseCompensationMode);
    }
}
