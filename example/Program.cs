/*
 * Builds a host setup on a simulated mainframe: the mainframe feeds a control unit, the control
 * unit feeds a setup context, and that context is made global before any work starts. A mainframe
 * diagnosis then runs its checks and confirmations, and each item's target and result names are
 * printed.
 */
using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;

// The host's part: the instrument (here its stand-in), the control unit and the context.
var mainframe = new SimulatedMainframe();
var cuio = new ControlUnitIO(mainframe);
var context = new SetupContext(cuio);
// Parameterless constructors such as CvSweepSetupFunction() read Setup.GlobalContext, so it is set
// before any of them run.
Setup.GlobalContext = context;
Console.WriteLine($"Mainframe {context.Configuration.MainFrame.Model}, revision {context.Configuration.MainFrame.RomRevision}");

using (var diagnosis = new MainFrameDiagnosis(cuio))
{
    diagnosis.TriggerIO.Diagnose();
    diagnosis.DigitalIO.Diagnose();
    // The simulated interlock is opened for the open check and closed again before the close
    // check.
    mainframe.InterlockOpen = true;
    diagnosis.InterlockOpen.Diagnose();
    mainframe.InterlockOpen = false;
    diagnosis.InterlockClose.Diagnose();
    diagnosis.HighVoltageLed.Blink();
    diagnosis.HighVoltageLed.Confirm(true);
    diagnosis.TouchPanel.Confirm(true);
    diagnosis.Lcd.Confirm(true);
    diagnosis.MeasurementLed.Confirm(true);
    diagnosis.Keys.Confirm(true);
    for (int i = 0; i < diagnosis.Count; i++)
    {
        IMainFrameDiagnosisItem item = diagnosis[i];
        // The -20 format left-aligns the target name in a 20-character column.
        Console.WriteLine($"{item.Target.Name,-20} {item.Result.Name}");
    }
}
