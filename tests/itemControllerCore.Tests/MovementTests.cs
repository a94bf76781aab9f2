/*
 * Drives device commands, power-stage and operating-mode waits, movements, referencing, encoder
 * commands, outputs and error handling of ControllerCore against a StandIn device. Results are
 * checked in the device's registers through its indexer, where device[n] is a register and
 * device[n, 1] its subindex 1. Most tests connect through Connect, which also enables the
 * controller unless enable: false is passed, as tests needing a disabled power stage do. Events
 * raised from the core's background polling arrive on other threads, so they are collected under a
 * lock or signalled through semaphores and reset events.
 */
using item.ControllerCore;
using Xunit;

namespace itemControllerCore.Tests;

/// <summary>
/// Device commands, power-stage waits, movements, referencing, outputs and errors against the
/// device stand-in.
/// </summary>
public class MovementTests
{
    /// <summary>
    /// Register 15 subindex 1 holds the status word and register 16 subindex 1 receives the
    /// movement command value; Endstufe is the EndstufeAktiv bit, used as a mask on the status
    /// word.
    /// </summary>
    const int Statusword = 15, Reglerfreigabe = 16, Endstufe = (int)StatusWord.EndstufeAktiv;

    static ControllerCore Connect(StandIn device, bool enable = true)
    {
        var core = device.Connect();
        // Asserting OK here makes a test fail at once if enabling already fails, before its own
        // checks run.
        if (enable) Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.EnableController));
        return core;
    }

    [Fact]
    public async Task DeviceCommandsReachTheStandIn()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);

        Assert.Equal(LogErrorCodes.OK, await core.SendDeviceCommandToControllerAsync(IlmuCmd.EnableController));
        // Masking with Endstufe checks only the power-stage bit, so other status bits may change
        // freely.
        Assert.Equal(Endstufe, device[Statusword, 1] & Endstufe);
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.DisableController));
        Assert.Equal(0, device[Statusword, 1] & Endstufe);

        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.SaveData));
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesWithoutCommParas));
        // 706 reads 222 only after the factory-values command, which came after SaveData; the
        // reset below brings it back to 0.
        Assert.Equal(222, device[706]);
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.SendAllValuesToController));
        Assert.Equal(0x10000, device[885]);
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.ReadAllValuesFromController));
        // SaveToSD answers with SaveToSDCompleted rather than OK, both through the device command
        // and through SaveToSDCardAsync, which writes SAVE_TO_SD into 1776.
        Assert.Equal(LogErrorCodes.SaveToSDCompleted, core.SendDeviceCommandToController(IlmuCmd.SaveToSD));
        Assert.Equal(LogErrorCodes.SaveToSDCompleted, await core.SaveToSDCardAsync());
        Assert.Equal((int)SDCardCommand.SAVE_TO_SD, device[1776]);

        // The reset restarts the stand-in from its saved values (SETDEFAULT came after SAVE!) and reconnects
        Assert.Equal(LogErrorCodes.OK, await core.SendDeviceCommandToControllerAsync(IlmuCmd.DeviceReset));
        Assert.Equal(ComStatus.CONNECTED, core.ComStatus);
        Assert.Equal(0, device[706]);
        // Reading the serial number 12345 through the typed getter shows the reconnected session
        // answers requests.
        Assert.Equal(12345u, core.GetComObjectValue<uint>(ComObjectType.SERIALNUMBER));
    }

    [Fact]
    public void RestoreTempObjectsAndDisconnectEndsTheConnection()
    {
        using var device = new StandIn();
        using var disconnected = new ManualResetEventSlim();
        using var core = Connect(device, enable: false);
        // Subscribed after connecting, so only the disconnect caused by the command below sets the
        // event.
        core.Disconnected += c => disconnected.Set();

        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.RestoreTempObjectsAndDisconnect));
        int requests = 0;
        // Counting requests from here on shows whether any polling continues after the command.
        device.Device.Trace = (request, answer) => Interlocked.Increment(ref requests);
        // 300 ms gives a still-running background poll time to send requests; the tuple below
        // expects none.
        Thread.Sleep(300);

        Assert.True(disconnected.IsSet);
        Assert.Equal((false, ComStatus.OFFLINE, 0), (core.IsConnected, core.ComStatus, requests));
    }

    [Fact]
    public async Task PowerStageAndOperatingModeWaitsSeeTheStatusChange()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);
        var states = new List<StatusWord>();
        // The handler runs on the polling thread, so the list is locked both here and when it is
        // checked at the end.
        core.StatusChanged += (c, e) => { lock (states) states.Add(e.StatusWord); };

        // The wait starts before the command, so the power-stage bit cannot change before the wait
        // looks for it.
        var on = core.WaitForPowerStageToggleOnAsync(2000);
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.EnableController));
        Assert.Equal(LogErrorCodes.OK, await on);

        var off = core.WaitForPowerStageToggleOffAsync(2000);
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.DisableController));
        Assert.Equal(LogErrorCodes.OK, await off);

        // An auto-parameterisation run switches the power stage on and off again; a long run lets
        // a wait that starts late on a loaded machine still see it on
        device.Device.CalibrationTime = TimeSpan.FromMilliseconds(800);
        // AUTOPARAM values 1 and 2 each start a run that switches the power stage on and off
        // again, which each on-then-off wait must see; the async and sync variants are checked
        // once each.
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.AUTOPARAM, 1));
        Assert.Equal(LogErrorCodes.OK, await core.WaitForPowerStageToggleOnAndThenOffAsync(2000));
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.AUTOPARAM, 2));
        Assert.Equal(LogErrorCodes.OK, core.WaitForPowerStageToggleOnAndThenOff(2000));

        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.ControlledByRPM));
        // The mode was already set by the write, so both waits find it, and register 564 holds
        // that mode.
        Assert.Equal(LogErrorCodes.OK, await core.WaitForOperatingModeToggleAsync(500, BetriebsArt.ControlledByRPM));
        Assert.Equal(LogErrorCodes.OK, core.WaitForOperatingModeToggle(500, BetriebsArt.ControlledByRPM));
        Assert.Equal(8, device[564]);

        // The background poll reports the status word with its meaning
        lock (states) Assert.Contains(states, s => s.HasFlag(StatusWord.EndstufeAktiv | StatusWord.Betriebsbereit));
    }

    [Fact]
    public async Task PositioningMovesFollowTheStandInToTheirEnd()
    {
        using var device = new StandIn();
        using var core = Connect(device);
        var seen = new List<(MovementMode, MovementStatus)>();
        core.MovementStatusChanged += c => { lock (seen) seen.Add((c.MovementMode, c.MovementStatus)); };

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.StartReferencingProcess));
        // Referencing writes 0x22 into register 16 subindex 1, and the synchronous call returns
        // only after the move has ended with NORMALEND and the reference is valid.
        Assert.Equal(0x22, device[Reglerfreigabe, 1]);
        Assert.True(((StatusWord)device[Statusword, 1]).HasFlag(StatusWord.ReferenceIsValid));
        Assert.Equal(MovementStatus.NORMALEND, core.MovementStatus);

        // Clearing keeps only the events of the next move, so Last() checks its own end.
        seen.Clear();
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.MoveToPosition, 50, 100, 1000));
        // An absolute move goes through the virtual_position_0 slot: the upper 16 bits select the
        // slot and the low half carries 0x21.
        Assert.Equal((int)controller_waypoint_positions.virtual_position_0 << 16 | 0x21, device[Reglerfreigabe, 1]);
        Assert.Equal(50, core.GetComObjectValue<double>(ComObjectType.POSACTUAL), 2);
        // After the move ends the core reports mode NormalStop, while the events show
        // MoveToPosition STARTED along the way.
        Assert.Equal(MovementMode.NormalStop, core.MovementMode);
        Assert.Equal(MovementStatus.NORMALEND, core.MovementStatus);
        lock (seen)
        {
            Assert.Contains((MovementMode.MoveToPosition, MovementStatus.STARTED), seen);
            Assert.Equal((MovementMode.NormalStop, MovementStatus.NORMALEND), seen.Last());
        }

        Assert.Equal(LogErrorCodes.OK, await core.SendMovementCommandToControllerAsync(MovementMode.MoveToPosition, -20, 100, 1000));
        Assert.Equal(-20, core.GetComObjectValue<double>(ComObjectType.POSACTUAL), 2);

        // A waypoint move returns at the start; the wait follows it to the target
        Assert.Equal(LogErrorCodes.OK, core.SetPosition(3, PositioningMode.NoChange, 10, 100, 1000));
        // Slot 3 was set to 10 mm; the waypoint command writes 3 << 16 | 0x21, which is 0x30021,
        // and returns while the move is still STARTED.
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.MoveToWaypoint, 3));
        Assert.Equal(3 << 16 | 0x21, device[Reglerfreigabe, 1]);
        Assert.Equal((MovementMode.MoveToWaypoint, MovementStatus.STARTED), (core.MovementMode, core.MovementStatus));
        // The wait follows the waypoint move to its end, where the position matches the slot's 10
        // mm.
        Assert.Equal(LogErrorCodes.OK, await core.WaitForMovementStartAndEndAsync(2000, 10));
        Assert.Equal(10, core.GetComObjectValue<double>(ComObjectType.POSACTUAL), 2);

        // Reversing runs until its stop
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.StartReversingProcess));
        // Reversing raises ResetAktiv and keeps running until stopped; the stop writes 36 and
        // leaves status STOPPED, not NORMALEND.
        Assert.True(((StatusWord)device[Statusword, 1]).HasFlag(StatusWord.ResetAktiv));
        Assert.Equal(LogErrorCodes.OK, core.SendMovementStopToController());
        Assert.Equal(36, device[Reglerfreigabe, 1]);
        Assert.Equal(MovementStatus.STOPPED, core.MovementStatus);
    }

    [Fact]
    public async Task SpeedTorqueJogAndStopsReachTheStandIn()
    {
        using var device = new StandIn();
        using var ended = new SemaphoreSlim(0);
        using var core = Connect(device);
        // Only NORMALEND releases the semaphore, so it signals the end of the start-torque search
        // below and not the stops.
        core.MovementStatusChanged += c => { if (c.MovementStatus == MovementStatus.NORMALEND) ended.Release(); };

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.MoveRPMForward));
        // A speed move switches the operating mode in 564 to ControlledByRPM by itself and puts a
        // positive value into 338.
        Assert.Equal((int)BetriebsArt.ControlledByRPM, device[564]);
        Assert.True(device[338] > 0);
        Assert.Equal((MovementMode.MoveRPMForward, MovementStatus.STARTED), (core.MovementMode, core.MovementStatus));
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.NormalStop));
        // NormalStop zeroes 338 and 344 and writes 1 into 316 and 16 into 308, checked together as
        // one tuple.
        Assert.Equal((0, 0, 1, 16), (device[338], device[344], device[316], device[308]));
        Assert.Equal(MovementStatus.STOPPED, core.MovementStatus);

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.MoveTorqueBackwards));
        Assert.Equal((int)BetriebsArt.ControlledByTorque, device[564]);
        // Backwards torque is a negative value in 344; the stop below returns it to 0.
        Assert.True(device[344] < 0);
        Assert.Equal(LogErrorCodes.OK, await core.SendMovementStopToControllerAsync());
        Assert.Equal(0, device[344]);

        // The start-torque search raises the torque until the axis moves
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.MoveForward));
        Assert.True(await ended.WaitAsync(3000));
        // Both 344 and 377 end positive, showing the torque had been raised when the axis moved.
        Assert.True(device[344] > 0 && device[377] > 0);
        Assert.True(SpinWait.SpinUntil(() => core.MovementMode == MovementMode.NormalStop, 2000));   // the mode switches right after the status event

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.JogBackwards));
        // Jogging backwards writes 40; 427 falling within 200 ms shows the axis moves in the
        // negative direction.
        Assert.Equal(40, device[Reglerfreigabe, 1]);
        int start = device[427];
        Thread.Sleep(200);
        Assert.True(device[427] < start);
        Assert.Equal(LogErrorCodes.OK, core.SendMovementStopToController());
        // Stopping a jog writes 37 and zeroes 377.
        Assert.Equal((37, 0), (device[Reglerfreigabe, 1], device[377]));

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.JogForward));
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.NotAus));
        // NotAus switches the power stage off and reports mode NotAus with status STOPPED, unlike
        // a normal stop, which ends in NormalStop.
        Assert.Equal(0, device[Statusword, 1] & Endstufe);
        Assert.Equal((MovementMode.NotAus, MovementStatus.STOPPED), (core.MovementMode, core.MovementStatus));
    }

    [Fact]
    public async Task CalibrationsAndTheIdentificationRunEnd()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.CalibrateMotorVoltage));
        // Motor-voltage calibration writes 1 into 712 and angle-encoder calibration writes 2; both
        // run with the power stage disabled and end with NORMALEND.
        Assert.Equal(1, device[712]);
        Assert.Equal(MovementStatus.NORMALEND, core.MovementStatus);
        Assert.Equal(LogErrorCodes.OK, await core.SendMovementCommandToControllerAsync(MovementMode.CalibrateAngleEncoder));
        Assert.Equal(2, device[712]);
        Assert.Equal(0, device[Statusword, 1] & Endstufe);

        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.CalibrateMotor));
        // Motor calibration writes 0x10 into 2016, and its successful identification leaves status
        // REFERENCED rather than NORMALEND.
        Assert.Equal(0x10, device[2016]);
        Assert.Equal(IdentMOKStatus.IdentSuccess, core.IdentMOKStatus);
        Assert.Equal(IdentMOKError.NoError, core.IdentMOKError);
        Assert.Equal(MovementStatus.REFERENCED, core.MovementStatus);

        device.Device.CalibrationTime = TimeSpan.FromMilliseconds(800);   // the wait below may start late
        // Writing 0x10 to IDENTCONTROL starts the identification without a movement command, so
        // only the wait follows it.
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.IDENTCONTROL, 0x10));
        Assert.Equal(LogErrorCodes.OK, await core.WaitForIdentStartAndEndAsync(2000));

        // The extents run references back and forth along a 500 mm rail (TFC 100)
        device.Device.Rail = 500 * 65536 / 100;
        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.EnableController));
        // With Rail at 500 * 65536 / 100 = 327680 the run reports a total distance of 503 and a
        // usable distance of 483, each to one decimal; the controller is enabled first because
        // this run moves the axis.
        Assert.Equal(LogErrorCodes.OK, core.SendMovementCommandToController(MovementMode.CalibrateExtents));
        Assert.Equal(MovementStatus.NORMALEND, core.MovementStatus);
        Assert.Equal(503, core.GetComObjectValue<double>(ComObjectType.TOTALDISTANCE), 1);
        Assert.Equal(483, core.GetComObjectValue<double>(ComObjectType.USABLEDISTANCE), 1);
    }

    [Fact]
    public async Task ReferencingInEachDirectionAndZeroPoint()
    {
        using var device = new StandIn();
        using var core = Connect(device);

        foreach (var (direction, method) in new[] { (ReferenceDirection.POSITIVE, 18), (ReferenceDirection.NEGATIVE, 17), (ReferenceDirection.NO_MOVEMENT, 34), (ReferenceDirection.CURRENTLY_SET, 34) })
        {
            // Clearing ReferenceIsValid before each run lets the later check prove that this run
            // set it again.
            device[Statusword, 1] &= ~(int)StatusWord.ReferenceIsValid;
            Assert.Equal(LogErrorCodes.OK, await core.StartReferencingAsync(direction));
            // The referencing method written into 574 depends on the direction: 18 for POSITIVE,
            // 17 for NEGATIVE and 34 for both NO_MOVEMENT and CURRENTLY_SET; 17 subindex 1 and 16
            // subindex 1 get the same values every time.
            Assert.Equal((method, 0x200, 0x22), (device[574], device[17, 1], device[Reglerfreigabe, 1]));
            Assert.Equal(LogErrorCodes.OK, core.WaitForReferencingOnAndThenOff(2000));
            Assert.True(((StatusWord)device[Statusword, 1]).HasFlag(StatusWord.ReferenceIsValid));
        }

        Assert.Equal(LogErrorCodes.OK, await core.SetZeroPointAsync(20, ReferenceMethod.LimitStopPos));
        Assert.Equal((int)ReferenceMethod.LimitStopPos, device[574]);
        // Setting the zero point writes its method into 574 and
        // SET_POSITION_OFFSET_AND_SAVE_PARAMETERS into 0x1EA.
        Assert.Equal((int)EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS, device[0x1EA]);
    }

    [Fact]
    public async Task EncoderCommandsAreWritten()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);

        // Every EncoderCommand value is sent in turn and must land unchanged in 0x1EA.
        foreach (EncoderCommand cmd in Enum.GetValues<EncoderCommand>())
        {
            Assert.Equal(LogErrorCodes.OK, await core.SendEncoderCommandAsync(cmd));
            Assert.Equal((int)cmd, device[0x1EA]);
        }
    }

    [Fact]
    public async Task OutputsChangeOnlyTheirPart()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);
        // Starting from 0x0C000007 shows which bits each output change touches and that the others
        // stay.
        device[1092] = 0x0C000007;

        Assert.Equal(LogErrorCodes.OK, core.SetDigitalOutput(DigitalOut.A1, true));
        // A1 on sets bits 10 and 11, turning 0x0C000007 into 0x0C000C07, and 1080 then has bits 1
        // and 3 set, matching A1 and the A3 bits 26 and 27 that were already on.
        Assert.Equal(0x0C000C07, device[1092]);
        Assert.Equal(0b1010, device[1080]);
        Assert.Equal(LogErrorCodes.OK, await core.SetDigitalOutputAsync(DigitalOut.A3, false));
        // A3 off clears only bits 26 and 27, leaving 0x00000C07, and bit 3 leaves 1080.
        Assert.Equal(0x00000C07, device[1092]);
        Assert.Equal(0b0010, device[1080]);
        Assert.Equal(LogErrorCodes.OK, core.SetDigitalOutput(DigitalOut.A18, true));
        // A18 sits in the next register, 1096, at bits 18 and 19.
        Assert.Equal(0x000C0000, device[1096]);

        Assert.Equal(LogErrorCodes.OK, core.SetAnalogOutput(AnalogOut.Amon0, 2.5));
        // Analog values are written as 16.16 fixed point into 1070 and 1071, so 2.5 gives 163840,
        // while 1066 and 1067 receive 9.
        Assert.Equal((9, (int)(2.5 * 65536)), (device[1066], device[1070]));
        Assert.Equal(LogErrorCodes.OK, await core.SetAnalogOutputAsync(AnalogOut.Amon1, -12));
        // -12 is limited to -10 and written as -655360.
        Assert.Equal((9, -10 * 65536), (device[1067], device[1071]));
    }

    [Fact]
    public async Task SetErrorIsReportedBlocksMovesIsDumpedAndCleared()
    {
        using var device = new StandIn();
        using var reported = new SemaphoreSlim(0);
        using var core = Connect(device);
        var reports = new List<List<string>>();
        // Reports arrive from the polling thread; each one releases the semaphore once, and the
        // list is locked for the final check.
        core.ErrorsReported += (c, list) => { lock (reports) reports.Add(list); reported.Release(); };

        device.Device.RaiseError(2);
        device.Device.RaiseError(40);
        Assert.True(await reported.WaitAsync(2000));
        Assert.True(core.HasError);
        // Each entry is the two-digit code, a dash, the two-digit subcode and the message, in the
        // order the errors were raised.
        Assert.Equal(new[] { "02-00 Speed control error", "40-00 Heat sink temperature too high" }, core.CurrentErrorCodes);

        // A movement is refused while errors are present, and the status becomes ERROR.
        Assert.Equal(LogErrorCodes.ControllerErrorsPresent, core.SendMovementCommandToController(MovementMode.JogForward));
        Assert.Equal(MovementStatus.ERROR, core.MovementStatus);

        // A buffer entry of age 0 ends the dump, so let the stand-in's operating time move on
        SpinWait.SpinUntil(() => device[704] > device.Device[627, 0, 0], 2000);
        try
        {
            // The dump is written to ErrorDumpLog.xml in the working directory and lists the
            // newest error first, so 40-00 comes before 02-00.
            Assert.Equal(LogErrorCodes.OK, await core.DumpErrorsAsync());
            var dump = ErrorDump.DeserializeFromXML("ErrorDumpLog.xml");
            Assert.Equal(new[] { "40-00", "02-00" }, dump.Errors.Select(e => e.Code));
            Assert.Equal("Heat sink temperature too high", dump.Errors[0].Msg);
            Assert.Empty(dump.Warnings);
        }
        finally { File.Delete("ErrorDumpLog.xml"); }

        Assert.Equal(LogErrorCodes.OK, await core.ClearWarningsAndErrorsAsync());
        // Clearing zeroes 604 and 605, and the core sends an empty report.
        Assert.Equal((0, 0), (device[604], device[605]));
        Assert.False(core.HasError);
        lock (reports) Assert.Empty(reports.Last());
        // After 300 ms of polling the errors must not come back, showing that the clear reached
        // the device and not just the core.
        Thread.Sleep(300);
        Assert.False(core.HasError);
    }

    [Fact]
    public async Task AnUntranslatedErrorCodeIsReportedAndDumped()
    {
        using var device = new StandIn();
        using var reported = new SemaphoreSlim(0);
        using var core = Connect(device);
        core.ErrorsReported += (c, list) => { if (list.Count > 0) reported.Release(); };

        device.Device.RaiseError(5, 3);
        Assert.True(await reported.WaitAsync(2000));
        // A code without a known message uses the code itself as its message, both in the current
        // list and in the dump.
        Assert.Equal(new[] { "05-03 05-03" }, core.CurrentErrorCodes);

        SpinWait.SpinUntil(() => device[704] > device.Device[627, 0, 0], 2000);
        try
        {
            Assert.Equal(LogErrorCodes.OK, await core.DumpErrorsAsync());
            var error = Assert.Single(ErrorDump.DeserializeFromXML("ErrorDumpLog.xml").Errors);
            Assert.Equal(("05-03", "05-03"), (error.Code, error.Msg));
        }
        finally { File.Delete("ErrorDumpLog.xml"); }
    }

    [Fact]
    public void TheHighestErrorOfAMainWordIsReported()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);

        device.Device.RaiseError(32);
        device.Device.RaiseError(96);
        Assert.True(SpinWait.SpinUntil(() => core.CurrentErrorCodes.Count == 2, 3000));
        // Codes 32 and 96 both have no known message, so each shows its code repeated as text, in
        // ascending order.
        Assert.Equal(new[] { "32-00 32-00", "96-00 96-00" }, core.CurrentErrorCodes);
        Assert.True(core.HasError);
    }

    [Fact]
    public void MovementIsRefusedWithTheCodesOfTheCode()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);

        // Without a valid reference an absolute move is refused with status NOREFERENCE; without
        // enable a jog is refused with NOENABLE.
        Assert.Equal(LogErrorCodes.NoReferencePosition, core.SendMovementCommandToController(MovementMode.MoveToPosition, 10, 100, 1000));
        Assert.Equal(MovementStatus.NOREFERENCE, core.MovementStatus);
        Assert.Equal(LogErrorCodes.ControllerNotEnabled, core.SendMovementCommandToController(MovementMode.JogForward));
        Assert.Equal(MovementStatus.NOENABLE, core.MovementStatus);

        Assert.Equal(LogErrorCodes.OK, core.SendDeviceCommandToController(IlmuCmd.EnableController));
        Assert.Equal(LogErrorCodes.OK, core.WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.ControlledByRPM));
        // With ForceMode false a jog in RPM mode is refused, and 16 subindex 1 still holds 1, so
        // no jog value was written.
        Assert.Equal(LogErrorCodes.MovementFailed_WrongMode, core.SendMovementCommandToController(MovementMode.JogForward, ForceMode: false));
        Assert.Equal(1, device[Reglerfreigabe, 1]);

        // A refused extents run ends, so the next one is refused for the mode again, not as already started
        Assert.Equal(LogErrorCodes.MovementFailed_WrongMode, core.SendMovementCommandToController(MovementMode.CalibrateExtents, ForceMode: false));
        Assert.Equal((MovementMode.NormalStop, MovementStatus.ERROR), (core.MovementMode, core.MovementStatus));
        Assert.Equal(LogErrorCodes.MovementFailed_WrongMode, core.SendMovementCommandToController(MovementMode.CalibrateExtents, ForceMode: false));
    }

    [Fact]
    public void WaitsTimeOutWhenTheStatusDoesNotChange()
    {
        using var device = new StandIn();
        using var core = Connect(device, enable: false);

        // Without enable and with the mode unchanged, each wait gives up after its 300 ms with
        // CommandTimeout.
        Assert.Equal(LogErrorCodes.CommandTimeout, core.WaitForPowerStageToggleOn(300));
        Assert.Equal(LogErrorCodes.CommandTimeout, core.WaitForOperatingModeToggle(300, BetriebsArt.ControlledByTorque));
    }
}
