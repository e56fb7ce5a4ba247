/*
 * Tests CMU correction and phase compensation against a simulated mainframe, watching its CMU8
 * channel. Each test connects the way the host does, through Connect: it sets a global
 * SetupContext, resets CmuCalibrationManager and restores the stored calibration. Run then drives
 * one console to its end. The checks compare the channel's points, standards, correction flags and
 * tables with the items' Applicable and Applied states. Sync, Terminate and fresh mainframes show
 * what the stored copy brings back.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Stubs;
using Xunit;

/// <summary>
/// The Global collection keeps these tests from running in parallel with the others in it, since
/// they replace Setup.GlobalContext and the manager's static state.
/// </summary>
[Collection("Global")]
public class CmuCalibrationTests
{
    private SimulatedMainframe mainframe = new SimulatedMainframe();
    private SimulatedMainframe.CmuChannel cmu;
    private ICmuCalibration calibration;

    public CmuCalibrationTests()
    {
        GlobalCollection.UseTemporaryProfile();
        calibration = Connect(mainframe);
        cmu = mainframe.Cmus[8];
    }

    /// <summary>
    /// What the host does at start: the context, then the stored calibration pushed to the
    /// instrument.
    /// </summary>
    private static ICmuCalibration Connect(SimulatedMainframe mainframe)
    {
        Setup.GlobalContext = new SetupContext(new ControlUnitIO(mainframe));
        CmuCalibrationManager.Reset();
        CmuCalibration calibration = CmuCalibrationManager.CmuCalibration;
        calibration.Restore();
        return calibration;
    }

    private static void Run(ICmuCalibrationConsole console)
    {
        // StateChanged is reset before Start so that a signal left over from an earlier run cannot
        // satisfy the first wait. The 10-second wait fails the test if the run never reports, and
        // the loop then polls InProgress every 100 ms until the run ends.
        console.StateChanged.Reset();
        console.Start();
        Assert.True(console.StateChanged.WaitOne(10000));
        while (console.InProgress) { console.StateChanged.WaitOne(100); }
        // The worker may still be on its way out; Abort waits for it.
        console.Abort();
    }

    /// <summary>
    /// Correction data live on the concrete CmuCalibrationItem, so the interface item is cast to
    /// reach them.
    /// </summary>
    private CmuCorrectionData Data => ((CmuCalibrationItem)calibration[0]).CorrectionData;

    [Fact]
    public void MeasuresAndAppliesEachCorrectionKind()
    {
        ICmuCalibrationItem item = calibration[0];
        // A fresh calibration sends the default frequency list and the standards.
        Assert.Equal(12, cmu.Points.Count);
        Assert.Equal(new double[] { 400, 0, 50 }, cmu.Standards[2]);

        // The operator puts the open, then the short, then the 50 ohm load on the fixture.
        mainframe.CmuCapacitance = 0;
        Run(item.OpenCorrection);
        mainframe.CmuConductance = 1e6;
        Run(item.ShortCorrection);
        mainframe.CmuConductance = 0.02;
        Run(item.LoadCorrection);

        // After the three runs, each of the 12 default frequencies has a point. The last one is at
        // 5 MHz, where the expected open secondary is 2π·5e6·3e-13 ≈ 9.42e-6 and the expected
        // short secondary is 2π·5e6·2e-8 ≈ 0.628.
        Assert.Equal(12, Data.Count);
        CorrDt point = Data[11];
        Assert.Equal(5e6, point.Frequency);
        Assert.Equal(2 * Math.PI * 5e6 * 3e-13, point.OpenSecondary, 1e-8);
        Assert.Equal(0.05, point.ShortPrimary, 1e-4);
        Assert.Equal(2 * Math.PI * 5e6 * 2e-8, point.ShortSecondary, 1e-4);
        Assert.Equal(50.05, point.LoadPrimary, 1e-2);
        foreach (ICmuCorrection correction in new[] { item.OpenCorrection, item.ShortCorrection, item.LoadCorrection })
        {
            correction.ThrowRuntimeException();
            Assert.True(correction.Applicable);
            Assert.True(correction.Applied);
        }
        // Each successful run leaves its correction switched on at the channel and CMU8
        // disconnected afterwards.
        Assert.Equal(new[] { true, true, true }, cmu.Corrections);
        Assert.False(mainframe.IsConnected(8));

        item.OpenCorrection.Apply(false);
        Assert.False(cmu.Corrections[0]);
        item.OpenCorrection.Apply(true);
        Assert.True(cmu.Corrections[0]);

        // A new standard goes to the instrument and makes the measured data stale.
        Assert.IsType<CpGModel>(Assert.Single(item.OpenCorrection.Standards));
        // The open correction offers a single Cp-G standard and refuses an Ls-Rs model with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => item.OpenCorrection.Standard = new LsRsModel());
        item.ShortCorrection.Standard = new LsRsModel(1e-9, 0.01);
        item.ShortCorrection.ApplyStandard();
        Assert.Equal(new double[] { 400, 1e-9, 0.01 }, cmu.Standards[1]);
        Assert.False(item.ShortCorrection.Applicable);
        Assert.False(item.ShortCorrection.Applied);
    }

    [Fact]
    public void CorrectionOptionsAreResent()
    {
        ICmuCalibrationItem item = calibration[0];
        Run(item.OpenCorrection);
        // Before any option is set, the open run reaches the mainframe with averaging {0, 2}.
        Assert.Equal(new[] { 0, 2 }, mainframe.CmuAveraging);

        var option = new CmuCorrectionOption
        {
            FrequencySet = new CmuCorrectionOption.FrequencyList(1e3, 1e5),
            AveragingOpt = CmuCorrectionOption.AveragingOpts.Plc,
            PlcAveraging = new CmuCorrectionOption.Averaging { Coeff = 4 },
        };
        item.SetCorrectionOption(option);
        // Setting an option keeps the very instance given and clears the measured data. It also
        // sends the new frequency list and resends the open standard.
        Assert.Same(option, item.GetCorrectionOption());
        Assert.Equal(0, Data.Count);
        Assert.Equal(new List<double> { 1e3, 1e5 }, cmu.Frequencies);
        Assert.Equal(new double[] { 100, 0, 0 }, cmu.Standards[0]);

        Run(item.LoadCorrection);
        // The Plc option with coefficient 4 reaches the mainframe as {2, 4}, and the load run
        // measures only the two listed frequencies.
        Assert.Equal(new[] { 2, 4 }, mainframe.CmuAveraging);
        Assert.Equal(2, Data.Count);

        // No option at all stands for the default one: the instrument's own list.
        item.SetCorrectionOption(null);
        Assert.Null(item.GetCorrectionOption().FrequencySet);
        Assert.Equal(12, cmu.Points.Count);
    }

    [Fact]
    public void SavedCalibrationIsRestoredAfterReset()
    {
        Run(calibration[0].OpenCorrection);
        Run(calibration[0].PhaseCompensation);
        // Sync stores the measured open correction and phase compensation, so the next Connect can
        // restore them.
        CmuCalibrationManager.Sync();

        // The instrument was switched off and on: everything comes from the stored copy.
        var fresh = new SimulatedMainframe();
        ICmuCalibration restored = Connect(fresh);
        Assert.NotSame(calibration, restored);
        // The fresh mainframe receives the same first point, only the open correction switched on,
        // all 250 tables and phase compensation applied. It is left out of extended command mode.
        Assert.Equal(cmu.Points[0], fresh.Cmus[8].Points[0]);
        Assert.Equal(new[] { true, false, false }, fresh.Cmus[8].Corrections);
        Assert.True(restored[0].OpenCorrection.Applied);
        Assert.Equal(250, fresh.Cmus[8].Tables.Count);
        Assert.True(fresh.Cmus[8].PhaseCompensationApplied);
        Assert.False(fresh.ExtendedCommandMode);

        // On another signal path the data no longer fit: only the list and standards are sent.
        var moved = new SimulatedMainframe { CmuPath = 1 };
        restored = Connect(moved);
        // With CmuPath 1 the stored data no longer apply, so neither the correction nor the phase
        // compensation is applied. The 12-point list is still sent.
        Assert.False(restored[0].PhaseCompensation.Applicable);
        Assert.False(moved.Cmus[8].PhaseCompensationApplied);
        Assert.False(restored[0].OpenCorrection.Applicable);
        Assert.Equal(12, moved.Cmus[8].Points.Count);

        // Terminate saves that; a mainframe without a CMU keeps no item.
        CmuCalibrationManager.Terminate();
        Assert.Equal(0, Connect(new SimulatedMainframe("Mainframe", "HRSMU")).Count);
        CmuCalibrationManager.Reset();
        Setup.GlobalContext = new SetupContext(new ControlUnitIO(new SimulatedMainframe()));
        // With no Restore call, the expected PathCode of 1 matches the CmuPath of the mainframe
        // whose state Terminate saved.
        Assert.Equal(1, CmuCalibrationManager.CmuCalibration[0].PathCode);
    }

    [Fact]
    public void PhaseCompensationIsMeasuredAndApplied()
    {
        ICmuPhaseCompensation phase = calibration[0].PhaseCompensation;
        Assert.False(phase.Applicable);
        Run(phase);
        phase.ThrowRuntimeException();
        Assert.True(phase.Applicable);
        Assert.True(phase.Applied);
        Assert.Equal(250, cmu.Tables.Count);

        phase.Apply(false);
        Assert.False(cmu.PhaseCompensationApplied);
        // Clearing the channel's tables before Apply(true) shows that applying resends all 250
        // tables from the host.
        cmu.Tables.Clear();
        phase.Apply(true);
        Assert.True(cmu.PhaseCompensationApplied);
        Assert.Equal(250, cmu.Tables.Count);
        Assert.False(mainframe.ExtendedCommandMode);

        // Discard drops the measured data, so the compensation is neither applicable nor applied
        // at the channel.
        phase.Discard();
        Assert.False(phase.Applicable);
        Assert.False(phase.Applied);
        Assert.False(cmu.PhaseCompensationApplied);
    }

    [Fact]
    public void FailedAndAbortedRunsLeaveNothingToApply()
    {
        ICmuCalibrationItem item = calibration[0];
        mainframe.CmuFault = true;
        Run(item.OpenCorrection);
        // A failed run throws its kind-specific exception once; a second ThrowRuntimeException on
        // the same correction no longer throws.
        var failed = Assert.Throws<CmuOpenCorrectionFailedException>(() => item.OpenCorrection.ThrowRuntimeException());
        Assert.Equal("CMU correction failed.", failed.Message);
        item.OpenCorrection.ThrowRuntimeException();
        Assert.False(item.OpenCorrection.Applicable);
        Run(item.PhaseCompensation);
        Assert.Throws<CmuPhaseCompensationFailedException>(() => item.PhaseCompensation.ThrowRuntimeException());
        Assert.False(item.PhaseCompensation.Applicable);

        // A run that does not end is aborted; its late answer does not reach the next query.
        mainframe.CmuFault = false;
        mainframe.CmuHold = true;
        foreach (ICmuCalibrationConsole console in new ICmuCalibrationConsole[] { item.LoadCorrection, item.PhaseCompensation })
        {
            // With CmuHold the run never finishes, so each console is aborted right after its
            // first state change. It must then be idle, report no error and have nothing to apply.
            console.StateChanged.Reset();
            console.Start();
            Assert.True(console.StateChanged.WaitOne(10000));
            console.Abort();
            Assert.False(console.InProgress);
            console.ThrowRuntimeException();
            Assert.False(console.Applicable);
        }
        Assert.False(mainframe.IsConnected(8));
        // An OPC query answering 1 shows that no late reply from the aborted runs is left waiting
        // in the buffer.
        Assert.Equal("1", Setup.GlobalContext.Cuio.QueryAsString(new OpcQ()));

        // Once the mainframe is offline, both the calibration and its item throw
        // OfflineOperationException.
        mainframe.Online = false;
        Assert.Throws<OfflineOperationException>(() => calibration.ThrowRuntimeException());
        Assert.Throws<OfflineOperationException>(() => item.ThrowRuntimeException());
    }
}
