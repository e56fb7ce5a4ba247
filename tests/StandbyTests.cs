/*
 * Tests the standby channel manager and its control. The standby definition is built from the
 * connected mainframe's SMUs, edited, saved and recalled; StandbyOn forces the assigned outputs
 * and StandbyOff damps them. Duplicate and out-of-range assignments are rejected or clamped, and
 * an instrument error during StandbyOn damps the outputs again. Each test starts from a temporary
 * profile and a reset manager over a fresh mainframe that is published as Setup.GlobalContext,
 * which is why the class belongs to the "Global" collection.
 */
using System;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Stubs;
using Xunit;

[Collection("Global")]
public class StandbyTests
{
    private SimulatedMainframe mainframe;
    private SetupContext context;

    public StandbyTests()
    {
        GlobalCollection.UseTemporaryProfile();
        StandbyChannelManager.Reset();
        Connect(new SimulatedMainframe());
    }

    /// <summary>
    /// Replaces both the mainframe and the context and publishes the context globally. The recall
    /// test reconnects through this to a different module set.
    /// </summary>
    private void Connect(SimulatedMainframe mainframe)
    {
        this.mainframe = mainframe;
        context = new SetupContext(new ControlUnitIO(mainframe));
        Setup.GlobalContext = context;
    }

    /// <summary>
    /// Looks up the assignment for a unit by name through an SmuDescriptor built with a null second
    /// argument.
    /// </summary>
    private StandbyChannelAssignment Assignment(StandbyChannelDefinition definition, string unit) =>
        definition.FindAssignmentFor(new SmuDescriptor(unit, null));

    /// <summary>
    /// SMU2 stands by at 1.5 V with 1 mA compliance, SMU3 at 1 uA with 5 V compliance.
    /// </summary>
    private StandbyChannelDefinition Assign()
    {
        StandbyChannelDefinition definition = StandbyChannelManager.Control.Definition;
        StandbyChannelAssignment v = Assignment(definition, "SMU2");
        v.Mode = StandbyChannelAssignment.OpMode.V;
        v.Source = new QualifiedDouble(1.5);
        v.Compliance = new QualifiedDouble(1e-3);
        v.Standby = true;
        StandbyChannelAssignment i = Assignment(definition, "SMU3");
        i.Mode = StandbyChannelAssignment.OpMode.I;
        i.Source = new QualifiedDouble(1e-6);
        i.Compliance = new QualifiedDouble(5);
        i.Standby = true;
        return definition;
    }

    [Fact]
    public void TheDefinitionIsBuiltFromTheSmusEditedSavedAndRecalled()
    {
        StandbyChannelDefinition definition = Assign();
        // One assignment for each SMU of the default mainframe.
        Assert.Equal(7, definition.Count);
        StandbyChannelAssignment i = Assignment(definition, "SMU3");
        Assert.Equal("A", i.SourceUnit);
        Assert.Equal("V", i.ComplianceUnit);
        Assert.Equal(0.1, i.Sources[i.Sources.Length - 1].Value);
        Assert.Equal(7, i.Units.Count);
        Assert.True(i.CanStandby);
        definition.Verify();
        // Sync stores the definition, so after Reset a freshly read Definition recalls it.
        StandbyChannelManager.Sync();

        // Recalled on a mainframe without the HVSMU: its assignment is dropped.
        StandbyChannelManager.Reset();
        // Modules are given per slot. Slot 7 is empty and the MFCMU gets no assignment, which
        // leaves 6.
        Connect(new SimulatedMainframe("Mainframe", "ASHRSMU", "HRSMU", "MPSMU", "HPSMU", "HCSMU", "HCSMU", null, "MFCMU"));
        definition = StandbyChannelManager.Control.Definition;
        Assert.Equal(6, definition.Count);
        StandbyChannelAssignment v = Assignment(definition, "SMU2");
        i = Assignment(definition, "SMU3");
        Assert.Equal(StandbyChannelAssignment.OpMode.V, v.Mode);
        Assert.Equal(1.5, v.Source.Value);
        Assert.Equal(1e-3, v.Compliance.Value);
        Assert.Equal(StandbyChannelAssignment.OpMode.I, i.Mode);
        Assert.Equal(1e-6, i.Source.Value);
        Assert.Equal(5, i.Compliance.Value);
        Assert.True(definition.IsStandby(i.Smu));
        Assert.False(definition.IsStandby(Assignment(definition, "SMU1").Smu));
        definition.Verify();
    }

    [Fact]
    public void StandbyOnForcesTheAssignedOutputsAndOffDampsThem()
    {
        StandbyChannelDefinition definition = Assign();
        // A bias replaced as a whole is the one forced.
        Assignment(definition, "SMU2").VBiasIntrinsic = new SmuVStepBiasIntrinsic { SourceValue = 2, ComplianceValue = 1e-3 };
        // SMU3 drives a 10 MOhm load.
        mainframe.Loads[3] = 1e7;
        StandbyChannelControl control = StandbyChannelManager.Control;
        int changed = 0, issuing = 0, issued = 0;
        control.StandbyStateChanged += (s, e) => changed++;
        control.CommandIssuing += (s, e) => issuing++;
        control.CommandIssued += (s, e) => issued++;

        control.StandbyOn();
        Assert.Equal(StandbyStates.FullyOn, control.State);
        Assert.True(control.InOperation);
        Assert.True(control.StateChanged.WaitOne(0));
        // SMU2 forces the replaced 2 V bias rather than 1.5 V, and 2 uA at 2 V implies a 1 MOhm
        // load.
        Assert.Equal(2, mainframe.OutputVoltage(2));
        Assert.Equal(2e-6, mainframe.OutputCurrent(2));
        // 1 uA into 10 Mohm would be 10 V: the 5 V compliance holds.
        Assert.Equal(5, mainframe.OutputVoltage(3));
        // 5 V across 10 MOhm gives 0.5 uA.
        Assert.Equal(5e-7, mainframe.OutputCurrent(3));
        Assert.False(mainframe.IsConnected(1));
        // One StandbyOn raises each event once.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { changed, issuing, issued });

        // An idle keeps the standby outputs, and a second StandbyOn sends nothing.
        new PortControl(context).Idle();
        control.StandbyOn();
        Assert.Equal(2, mainframe.OutputVoltage(2));
        Assert.Equal(1, issuing);

        // StandbyOff zeroes and disconnects the outputs. The state changed only twice, because the
        // repeated StandbyOn changed nothing.
        control.StandbyOff();
        Assert.Equal(StandbyStates.FullyOff, control.State);
        Assert.False(control.InOperation);
        Assert.Equal(0, mainframe.OutputVoltage(2));
        Assert.Equal(0, mainframe.OutputCurrent(3));
        Assert.False(mainframe.IsConnected(2));
        Assert.Equal(2, changed);
    }

    [Fact]
    public void DuplicatesAndValuesBeyondTheUnitAreRejected()
    {
        StandbyChannelDefinition definition = Assign();
        StandbyChannelAssignment v = Assignment(definition, "SMU2");
        // Add appends a blank assignment, and setting its unit to SMU2's creates the duplicate.
        StandbyChannelAssignment duplicate = definition.Add();
        duplicate.Unit = v.Unit;
        Assert.Throws<DuplicateStandbyChannelAssignmentException>(() => definition.Verify());
        // StandbyOn checks the definition first and stays FullyOff when the check fails.
        Assert.Throws<DuplicateStandbyChannelAssignmentException>(() => StandbyChannelManager.Control.StandbyOn());
        Assert.Equal(StandbyStates.FullyOff, StandbyChannelManager.Control.State);

        // Moves wrap round; removing the duplicate makes the definition valid again.
        Assert.Equal(0, definition.Move(duplicate, 1));
        Assert.Equal(7, definition.Move(duplicate, -1));
        definition.Remove(duplicate);
        definition.Verify();

        // 150 V is beyond the HRSMU; the fix-up clamps it, and 0.1 A at 100 V to the power limit.
        v.Source = new QualifiedDouble(-150);
        // Verify throws for -150 V.
        Assert.Throws<ArgumentOutOfRangeException>(() => definition.Verify());
        v.Compliance = new QualifiedDouble(0.1);
        // The fix-up clamps -150 V to -100 V and lowers 0.1 A to 0.02 A, and 100 V × 0.02 A is 2
        // W.
        StandbyChannelManager.Control.FixUpDefinition();
        Assert.Equal(-100, v.Source.Value);
        Assert.Equal(0.02, v.Compliance.Value, 1e-12);
        // The mode setter throws ArgumentException for a mode other than V or I.
        Assert.Throws<ArgumentException>(() => v.Mode = new Descriptor("VPulse"));
        definition.Verify();
    }

    [Fact]
    public void AnInstrumentErrorOnStandbyOnDampsTheOutputs()
    {
        Assign();
        StandbyChannelControl control = StandbyChannelManager.Control;
        int issued = 0;
        control.CommandIssued += (s, e) => issued++;
        // The queued instrument error 655 makes the next StandbyOn fail.
        mainframe.PushError(655, "Standby off required");

        GenericSetupException e = Assert.Throws<GenericSetupException>(() => control.StandbyOn());
        // Only error 655 calls for a mandatory standby off; a parameter out of range does not.
        Assert.True(control.MandatoryStandbyOffRequired(e));
        Assert.False(control.MandatoryStandbyOffRequired(new GenericSetupException(SimulatedMainframe.ParameterOutOfRange, "")));
        Assert.Equal(StandbyStates.FullyOff, control.State);
        // The one command was issued, then the outputs were damped and the state went back to
        // FullyOff.
        Assert.Equal(1, issued);
        Assert.False(mainframe.IsConnected(2));
        Assert.Equal(0, mainframe.OutputVoltage(3));
    }
}
