/*
 * Drives a motion controller through its communication objects: device commands (enable, disable,
 * reset, save, SD card store and load, factory defaults), movement starts and stops,
 * absolute-encoder commands, zero-point setup and referencing. Each operation writes and reads
 * controller objects through WriteComObject, GetComObjectValue and
 * ReadComObjectFromController_Internal. Many steps pause with Thread.Sleep or poll against a
 * timeout, so the synchronous methods block their caller, and the Async variants wrap them with
 * TaskConverter.ToTaskAsync. The fields ComStatus, MovementMode, MovementStatus, MovementActive
 * and LastMovementSwitch hold the shared state. Movements are refused unless ComStatus is
 * CONNECTED, and the stop path picks its write from the MovementMode left by the last start.
 * SetZeroPoint chains StartReferencing, the referencing wait, an encoder command and SaveData into
 * one sequence.
 */
using item.Logger;
using System;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Controller Control

        /// <summary>
        /// Sendet an Controller.
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public LogErrorCodes SendDeviceCommandToController(IlmuCmd Command)
        {
            // Dispatches on Command. Cases that return early report their own outcome. Cases that
            // break, and any command value without a case, fall through to the final return of OK.
            LogEvent("Send Controller Command: " + Command.ToString(), (int)LogErrorCodes.ControllerCommand, false, LogType.Info);

            switch (Command)
            {
                case IlmuCmd.EnableController:
                    {
                        StatusWord status;
                        // Polls the status word and rewrites the enable request every 500 ms until
                        // the power stage reports active or 2000 ms have passed. For example, a
                        // stage that never comes up is read and written about four times (near 0,
                        // 500, 1000 and 1500 ms) before CommandTimeout is returned.
                        DateTime start = DateTime.UtcNow;
                        do
                        {
                            status = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                            // The write is skipped when the stage is already active, so enabling
                            // an enabled controller returns OK after one status read without
                            // touching REGLERFREIGABE.
                            if (!status.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                this.WriteComObject(ComObjectType.REGLERFREIGABE, 1u);  //  0001 on
                                System.Threading.Thread.Sleep(500);
                            }
                        } while (!status.HasFlag(StatusWord.EndstufeAktiv) && (DateTime.UtcNow - start).TotalMilliseconds < 2000);
                        return status.HasFlag(StatusWord.EndstufeAktiv) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
                    }

                case IlmuCmd.DisableController:
                    {
                        StatusWord status;
                        // Mirror of the enable loop with the condition inverted: value 2 is
                        // written while the power stage still reports active, with the same 500 ms
                        // step and 2000 ms limit.
                        DateTime start = DateTime.UtcNow;
                        do
                        {
                            status = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);
                            if (status.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                this.WriteComObject(ComObjectType.REGLERFREIGABE, 2u);
                                System.Threading.Thread.Sleep(500);
                            }
                        } while (status.HasFlag(StatusWord.EndstufeAktiv) && (DateTime.UtcNow - start).TotalMilliseconds < 2000);
                        return !status.HasFlag(StatusWord.EndstufeAktiv) ? LogErrorCodes.OK : LogErrorCodes.CommandTimeout;
                    }

                case IlmuCmd.DeviceReset:
                    System.Threading.Thread.Sleep(250);
                    // ComStatus leaves CONNECTED before Connection.Reset runs, so
                    // SendMovementCommandToController rejects moves while the device restarts;
                    // position data is cleared at the same point.
                    this.ComStatus = ComStatus.OFFLINE;

                    LogErrorCodes result = LogErrorCodes.OK;
                    ClearPositionData();
                    if (Connection.Reset())
                    {
                        this.ComStatus = ComStatus.CONNECTED;
                        OnStartConnection(false);
                        // DisableBusSystemsAfterReset acts once. After a successful reset it
                        // deactivates all bus systems, restricts the enable selector to OnlyPC and
                        // then clears itself, so later resets skip this step unless the flag is
                        // set again.
                        if (DisableBusSystemsAfterReset)
                        {
                            this.DeactivateAllBusSystems();
                            this.SetClearanceSelector(ReglerFreigabeSelector.OnlyPC);
                            DisableBusSystemsAfterReset = false;
                        }
                    }
                    else
                    {
                        // On failure the connection is stopped with Permanently false, ComStatus
                        // becomes TRYCONNECTION, and CommandTimeout is returned.
                        OnStopConnection(false);
                        this.ComStatus = ComStatus.TRYCONNECTION;
                        result = LogErrorCodes.CommandTimeout;
                    }
                    // This entry is written after both branches, so callers must check the
                    // returned code to learn whether reconnection succeeded.
                    LogEvent("DeviceReset completed", (int)LogErrorCodes.DeviceResetCompleted, true, LogType.Success);
                    return result;

                case IlmuCmd.SaveData:
                    System.Threading.Thread.Sleep(250);

                    // A false result from Connection.SaveParams yields SaveParamsFailed rather
                    // than a generic error; SetZeroPoint receives this code through
                    // ExecuteAndMergeError.
                    if (!Connection.SaveParams())
                    {
                        LogEvent("SaveParams failed", (int)LogErrorCodes.SaveParamsFailed, true, LogType.Warn);
                        return LogErrorCodes.SaveParamsFailed;
                    }
                    else
                    {
                        LogEvent("SaveParams completed", (int)LogErrorCodes.SaveParamsCompleted, true, LogType.Success);
                        return LogErrorCodes.OK;
                    }

                case IlmuCmd.SaveToSD:
                    {
                        System.Threading.Thread.Sleep(250);
                        // On success this case returns SaveToSDCompleted rather than OK, so a
                        // caller testing for OK sees a successful save as a different result; a
                        // failed write returns the write's own code.
                        LogErrorCodes lec = (this.WriteComObject(ComObjectType.SDCARDCOMMAND, SDCardCommand.SAVE_TO_SD));
                        if (lec == LogErrorCodes.OK)
                        {
                            LogEvent("SaveToSD completed", (int)LogErrorCodes.SaveToSDCompleted, true, LogType.Success);
                            return LogErrorCodes.SaveToSDCompleted;
                        }
                        else return lec;
                    }

                case IlmuCmd.ReadFromSD:
                    System.Threading.Thread.Sleep(250);
                    LogErrorCodes error = (this.WriteComObject(ComObjectType.SDCARDCOMMAND, SDCardCommand.LOAD_FROM_SD));
                    // ComStatus goes OFFLINE right after the load command is written, whatever its
                    // result, and position data is cleared before any reconnect attempt.
                    this.ComStatus = ComStatus.OFFLINE;
                    ClearPositionData();
                    if (error == LogErrorCodes.OK)
                    {
                        // After a fixed 10 s wait, the loop makes 19 reconnect attempts 250 ms
                        // apart (++delay takes the values 1 to 19 before reaching 20). The device
                        // therefore gets roughly 14.75 s in all before CommandTimeout.
                        System.Threading.Thread.Sleep(10000);

                        int delay = 0;
                        while(++delay < 20)
                        {
                            System.Threading.Thread.Sleep(250);
                            // Any result from Connect other than ComDeviceType.NONE counts as
                            // reconnected. ClearConnection and OnStartConnection(false) then run
                            // before LoadFromSDCompleted, not OK, is returned.
                            if(Connection.Connect(ComDeviceType.NONE) != ComDeviceType.NONE)
                            {
                                this.Connection.ClearConnection();
                                this.ComStatus = ComStatus.CONNECTED;
                                OnStartConnection(false);
                                LogEvent("ReadFromSD completed", (int)LogErrorCodes.LoadFromSDCompleted, true, LogType.Success);
                                return LogErrorCodes.LoadFromSDCompleted;
                            }
                        }
                        OnStopConnection(false);
                        this.ComStatus = ComStatus.TRYCONNECTION;
                        error = LogErrorCodes.CommandTimeout;
                    }
                    else
                    {
                        // If the load command itself failed, the link is set back to CONNECTED,
                        // and CommandFailed replaces the write's own error code.
                        this.ComStatus = ComStatus.CONNECTED;
                        error = LogErrorCodes.CommandFailed;
                    }
                    return error;

                case IlmuCmd.DeviceSetFactoryValuesAndReset:
                    System.Threading.Thread.Sleep(250);
                    this.ComStatus = ComStatus.OFFLINE;
                    LogErrorCodes result2 = LogErrorCodes.OK;
                    ClearPositionData();
                    // Uses Connection.Init instead of Reset but otherwise follows the DeviceReset
                    // pattern: OFFLINE and cleared positions first, then either CONNECTED with
                    // OnStartConnection or TRYCONNECTION with CommandTimeout. The one-shot
                    // bus-system step is not applied here.
                    if (Connection.Init())
                    {
                        this.ComStatus = ComStatus.CONNECTED;
                        OnStartConnection(false);
                    }
                    else
                    {
                        OnStopConnection(false);
                        this.ComStatus = ComStatus.TRYCONNECTION;
                        result2 = LogErrorCodes.CommandTimeout;
                    }
                    LogEvent("DeviceSetFactoryValuesAndReset completed", (int)LogErrorCodes.DeviceToFactorySettingsCompleted, true, LogType.Success);
                    return result2;

                // These four commands start their work and break out to the final OK, so the
                // returned code does not reflect what WriteAllComObjectsToController,
                // OnStartConnection, RestoreObjects or the SETDEFAULT write did.
                case IlmuCmd.SendAllValuesToController:
                    WriteAllComObjectsToController(0);
                    break;

                case IlmuCmd.ReadAllValuesFromController:
                    OnStartConnection(false);
                    break;

                case IlmuCmd.RestoreTempObjectsAndDisconnect:
                    // Objects are restored while the connection is still up, and only then is the
                    // connection stopped with Permanently set.
                    this.RestoreObjects();
                    OnStopConnection(Permanently: true);
                    break;

                case IlmuCmd.DeviceSetFactoryValuesWithoutCommParas:
                    System.Threading.Thread.Sleep(250);
                    ClearPositionData();
                    // Position data is cleared before the SETDEFAULT write. Unlike
                    // DeviceSetFactoryValuesAndReset, this case leaves ComStatus and the
                    // connection untouched.
                    this.WriteComObject(ComObjectType.SETDEFAULT, 222);
                    break;
            }
            return LogErrorCodes.OK;
        }

        #endregion Controller Control

        #region Movement

        /// <summary>
        /// Sends a command to the controller in asynchronous mode.
        /// </summary>
        /// <param name="Movement"></param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SendMovementCommandToControllerAsync(MovementMode Movement, double Position = 0.0, double Speed = 0.0, double Acceleration = 0.0, PositioningMode Mode = PositioningMode.NoChange, Boolean ForceMode = true)
        {
            // Runs the blocking SendMovementCommandToController through TaskConverter.ToTaskAsync
            // with the same arguments; ConfigureAwait(false) keeps the continuation off the
            // caller's synchronization context.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SendMovementCommandToController(Movement, Position, Speed, Acceleration, Mode, ForceMode); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sendet ein Bewegungskommand an den Controller.
        /// </summary>
        /// <param name="Movement"></param>
        /// <returns></returns>
        public LogErrorCodes SendMovementCommandToController(MovementMode Movement, double Position = 0.0, double Speed = 0.0, double Acceleration = 0.0, PositioningMode Mode = PositioningMode.NoChange, Boolean ForceMode = true)
        {
            // Every movement, including the two stop modes, is refused while ComStatus is not
            // CONNECTED, which includes the reset and SD load phases above. MovementStatus is set
            // to OFFLINE alongside the error.
            if (ComStatus != ComStatus.CONNECTED)
            {
                this.MovementStatus = MovementStatus.OFFLINE;
                LogEvent("SendMovementCommandToController - Not connected to controller", (int)LogErrorCodes.NotConnected, true, LogType.Error);
                return LogErrorCodes.NotConnected;
            }

            // Numbers are logged with one decimal place, so a Position of 12.345 appears as 12.3.
            LogEvent("SendMovementCommandToController(" + Movement.ToString() + ", " +
                        Position.ToString("0.0") + ", " +
                        Speed.ToString("0.0") + ", " +
                        Acceleration.ToString("0.0") + ", " +
                        Mode.ToString() + ", " + ForceMode.ToString(), 0, false, LogType.Info);

            LogErrorCodes ReturnValue = LogErrorCodes.OK;

            // NotAus and NormalStop are handled here and skip both the checks and the start switch
            // below. SendMovementStopToController acts on the MovementMode of the movement being
            // stopped, which is why MovementMode is updated only at the end of this method.
            switch (Movement)
            {
                // MovementMode.NotAus will einen Reset ausloesen
                case MovementMode.NotAus:
                    // Writes 2 to REGLERFREIGABE, the same value DisableController uses, before
                    // running the regular stop.
                    this.WriteComObject(ComObjectType.REGLERFREIGABE, 2u);  //  0010 Notaus
                    ReturnValue = SendMovementStopToController();
                    break;

                // MovementMode.NormalStop: Signal aller Bewegungen wegnehmen
                case MovementMode.NormalStop:
                    ReturnValue = SendMovementStopToController();
                    break;
            }

            /// Nur True wenn es um aktive Bewegungskommandos geht. Ansonsten wird nur noch der Stop ausgeführt
            if (Movement != MovementMode.NormalStop && Movement != MovementMode.NotAus)
            {
                /// <summary>
                /// Statuswort vorbereiten
                /// </summary>
                uint statuswert = this.GetComObjectValue<uint>(ComObjectType.STATUSWORD);

                // Digital inputs 4 and 5 are checked only when CurrentController requires them.
                // The checks run in a fixed order (inputs, HasError, reference, power stage), and
                // the first one that fails decides the returned error and MovementStatus.
                if ( ( !IsDinEnabled(4) && CurrentController.RequiresDin4 ) || ( !IsDinEnabled(5) && CurrentController.RequiresDin5 ) )
                {
                    this.MovementStatus = MovementStatus.NOSWITCH;
                    LogEvent("SendMovementCommandToController - Controller or power not enabled.", (int)LogErrorCodes.NoPowerOrNotEnabled, true, LogType.Error);
                    return LogErrorCodes.NoPowerOrNotEnabled;
                }

                if (this.HasError)
                {
                    this.MovementStatus = MovementStatus.ERROR;
                    LogEvent("SendMovementCommandToController - controller errors.", (int)LogErrorCodes.ControllerErrorsPresent, true, LogType.Error);
                    return LogErrorCodes.ControllerErrorsPresent;
                }

                /// <summary>
                /// wenn eine Positionierung an einen gelernten Wegpunkt bzw. eine Anfahrt an eine angegebene Position (Mode=PositioningMode.Absolute) erfolgen soll, muss die Referenzfahrt durchgefuehrt sein
                /// </summary>
                if ((Movement == MovementMode.MoveToWaypoint || Movement == MovementMode.MoveToPosition) && (statuswert & (uint)StatusWord.PositionReference) == 0)
                {
                    // MoveToWaypoint and MoveToPosition need the PositionReference bit in the
                    // status word obtained above through GetComObjectValue; without it they return
                    // NoReferencePosition with status NOREFERENCE.
                    this.MovementStatus = MovementStatus.NOREFERENCE;
                    LogEvent("SendMovementCommandToController - No reference position.", (int)LogErrorCodes.NoReferencePosition, true, LogType.Error);
                    return LogErrorCodes.NoReferencePosition;
                }

                /// <summary>
                /// wenn keine Referenzfahrt, keine Drehmoment/Drehzahl-Bewegung und keine Antenne gesucht wird, muss die Freigabe auf lokal am Controller oder an den Busschnittstellen
                /// und nicht lokal am Laptop stehen
                /// </summary>
                UInt32 reglerfreigabeselector = this.GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);
                // The four calibration modes are exempt from the power-stage check. Every other
                // active movement, including referencing and jogging, needs EndstufeAktiv,
                // otherwise it returns ControllerNotEnabled with status NOENABLE.
                if (Movement != MovementMode.CalibrateMotor &&
                    Movement != MovementMode.CalibrateAngleEncoder &&
                    Movement != MovementMode.CalibrateMotorVoltage &&
                    Movement != MovementMode.CalibrateExtents &&
                    (statuswert & (uint)StatusWord.EndstufeAktiv) == 0)
                {
                    this.MovementStatus = MovementStatus.NOENABLE;
                    LogEvent("SendMovementCommandToController - Controller not enabled.", (int)LogErrorCodes.ControllerNotEnabled, true, LogType.Error);
                    return LogErrorCodes.ControllerNotEnabled;
                }
            }

            // die aktiven Bewegungen starten: Referenzfahrt und Absolutpositionierung
            switch (Movement)
            {
                case MovementMode.CalibrateMotor:
               
                    // Captures the current software end limits before identification: max_value
                    // receives SWENDSWITCHMINIMUMH and min_value receives SWENDSWITCHMAXIMUMH, and
                    // each is written back to the object it came from at the end of this case.
                    double max_value = GetComObjectValue<double>(ComObjectType.SWENDSWITCHMINIMUMH); 
                    double min_value = GetComObjectValue<double>(ComObjectType.SWENDSWITCHMAXIMUMH);

                    // The start command is sent before the mode switch is logged and MovementMode,
                    // LastMovementSwitch and the STARTED status are set.
                    ReturnValue = Movement_CalibrateMotorStart();

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // Blocks up to 120000 ms (two minutes) for identification to start and finish.
                    // Its code is handed to ExecuteAndMergeError together with ReturnValue, and
                    // the steps below run whatever it returned.
                    ExecuteAndMergeError(ref ReturnValue , WaitForIdentStartAndEnd(120000));

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = MovementMode.NormalStop;

                    // These objects are read back from the controller after the run. IDENTSTATUS
                    // is read first, ahead of the IdentMOKStatus test below.
                    ReadComObjectFromController_Internal(ComObjectType.IDENTSTATUS);
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTTIME);
                    ReadComObjectFromController_Internal(ComObjectType.SPEEDCONTROLGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.SPEEDCONTROLTIME);
                    ReadComObjectFromController_Internal(ComObjectType.SPEEDACTUALFILTER);
                    ReadComObjectFromController_Internal(ComObjectType.POSCONTROLGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.POLEPAIRS);
                    ReadComObjectFromController_Internal(ComObjectType.RESOLVEROFFSET);
                    ReadComObjectFromController_Internal(ComObjectType.MOTOR_PHASEORDER);

                    // The final status is REFERENCED only when IdentMOKStatus carries
                    // IdentSuccess, otherwise MOTORFAULT. This is set even if ReturnValue already
                    // holds an error.
                    SetMovementStatus(IdentMOKStatus.HasFlag(IdentMOKStatus.IdentSuccess) ? MovementStatus.REFERENCED : MovementStatus.MOTORFAULT);

                    // The values captured above are clamped to plus or minus 100000 before
                    // writing: a captured minimum of -250000 is written as -100000, while -500
                    // stays -500.
                    WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, Math.Max(-100000, max_value)); // old min value, alwas min on old established max value
                    WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, Math.Min( 100000, min_value)); // old max_value, always max on old established min value
                    
                    return ReturnValue;

                case MovementMode.CalibrateExtents:
                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    // Mode and the STARTED status are set before Movement_DoMessfahrt, and this
                    // case neither waits separately nor resets MovementMode to NormalStop. The
                    // closing log reads this.MovementMode after that call, so it shows whatever
                    // mode the call left.
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    ReturnValue = Movement_DoMessfahrt(ForceMode);
                    LogEvent("Switching Movement: " + Movement.ToString() + " -> " + this.MovementMode.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);

                    return ReturnValue;

                case MovementMode.MoveToPosition:
                    // The absolute target goes into the virtual_position_0 waypoint slot together
                    // with Mode, Speed and Acceleration, and positioning is then started to that
                    // slot, so MoveToPosition reuses the waypoint path.
                    SetPosition((int)controller_waypoint_positions.virtual_position_0, Mode, Position, Speed, Acceleration);
                    ReturnValue = Movement_PositionierenStart((int)controller_waypoint_positions.virtual_position_0, ForceMode);
                   

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // WaitForMovementStartAndEnd gets the same Position and a 120000 ms limit.
                    // Afterwards the mode returns to NormalStop and the status becomes NORMALEND
                    // even if the wait reported an error, so only ReturnValue carries a failure.
                    ExecuteAndMergeError(ref ReturnValue, WaitForMovementStartAndEnd(120000, Position));

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = MovementMode.NormalStop;
                    this.SetMovementStatus(MovementStatus.NORMALEND);

                    return ReturnValue;

                case MovementMode.CalibrateMotorVoltage:
                    // AUTOPARAM 1 starts this calibration and AUTOPARAM 2 the angle-encoder one;
                    // SendMovementStopToController writes 0 to the same object for both modes.
                    ReturnValue = this.WriteComObject(ComObjectType.AUTOPARAM, 1);
                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    // Waits up to 5000 ms for the power stage to switch on and back off, then sets
                    // NORMALEND and reads back the current-loop gain and time.
                    ExecuteAndMergeError(ref ReturnValue, WaitForPowerStageToggleOnAndThenOff(5000));

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = MovementMode.NormalStop;
                    this.SetMovementStatus(MovementStatus.NORMALEND);

                    ReadComObjectFromController_Internal(ComObjectType.CURRENTGAIN);
                    ReadComObjectFromController_Internal(ComObjectType.CURRENTTIME);

                    return ReturnValue;

                case MovementMode.CalibrateAngleEncoder:
                    // Same flow as CalibrateMotorVoltage with AUTOPARAM 2, but the readback covers
                    // pole pairs, resolver offset and motor phase order.
                    ReturnValue = this.WriteComObject(ComObjectType.AUTOPARAM, 2);
                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    SetMovementStatus(MovementStatus.STARTED);

                    ExecuteAndMergeError(ref ReturnValue, WaitForPowerStageToggleOnAndThenOff(5000));

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = MovementMode.NormalStop;

                    this.SetMovementStatus(MovementStatus.NORMALEND);

                    ReadComObjectFromController_Internal(ComObjectType.POLEPAIRS);
                    ReadComObjectFromController_Internal(ComObjectType.RESOLVEROFFSET);
                    ReadComObjectFromController_Internal(ComObjectType.MOTOR_PHASEORDER);
                    return ReturnValue;

                case MovementMode.StartReferencingProcess:
                    // Movement_ReferenzfahrtStart is called directly, so whatever REFERENZMETHODE
                    // is already configured is used. NoDriveReferencing instead goes through
                    // StartReferencing, which writes method 34 first.
                    ReturnValue = Movement_ReferenzfahrtStart(ForceMode);

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    this.SetMovementStatus(MovementStatus.STARTED);

                    // Waits up to 120000 ms for referencing to switch on and then off, then resets
                    // the mode and status and reads NULLIMPULSDISTANCE.
                    ExecuteAndMergeError(ref ReturnValue, WaitForReferencingOnAndThenOff(120000));

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = MovementMode.NormalStop;
                    this.SetMovementStatus(MovementStatus.NORMALEND);

                    ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);

                    return ReturnValue;

                case MovementMode.NoDriveReferencing:
                    // StartReferencing with NO_MOVEMENT writes reference method 34 and the
                    // configuration word, then starts the run; the wait and the readback match
                    // StartReferencingProcess.
                    ReturnValue = StartReferencing(ReferenceDirection.NO_MOVEMENT, ForceMode);

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = Movement;
                    LastMovementSwitch = DateTime.UtcNow;
                    this.SetMovementStatus(MovementStatus.STARTED);

                    ExecuteAndMergeError(ref ReturnValue, WaitForReferencingOnAndThenOff(120000));

                    LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + MovementMode.NormalStop.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
                    this.MovementMode = MovementMode.NormalStop;
                    this.SetMovementStatus(MovementStatus.NORMALEND);

                    ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);

                    return ReturnValue;

                case MovementMode.MoveToWaypoint:
                    // Position is truncated to a waypoint index, so 3.7 selects waypoint 3. Unlike
                    // MoveToPosition, this case does not wait; it falls through to the common
                    // tail, which marks the movement started.
                    ReturnValue = this.Movement_PositionierenStart((int)Position, ForceMode);
                    break;

                case MovementMode.MoveBackwards:
                    // Both directions call Movement_AnfahrenStart with only ForceMode, so this
                    // method passes no direction to it.
                    ReturnValue = this.Movement_AnfahrenStart(ForceMode);
                    break;

                case MovementMode.MoveForward:
                    ReturnValue = this.Movement_AnfahrenStart(ForceMode);
                    break;

                case MovementMode.MoveTorqueBackwards:
                    // The torque sign carries the direction: backwards stores the negated
                    // DREHMOMENT value in SollDrehmoment. The assignment must come before
                    // Movement_DrehmomentStart runs.
                    SollDrehmoment = -this.GetComObjectValue<double>(ComObjectType.DREHMOMENT);
                    ReturnValue = this.Movement_DrehmomentStart(ForceMode);
                    break;

                case MovementMode.MoveTorqueForward:
                    SollDrehmoment = this.GetComObjectValue<double>(ComObjectType.DREHMOMENT);
                    ReturnValue = this.Movement_DrehmomentStart(ForceMode);
                    break;

                case MovementMode.MoveRPMBackwards:
                    // Here the direction is passed as a signed argument instead, so a DREHZAHL of
                    // 1500 is sent as -1500 for backwards.
                    ReturnValue = this.Movement_DrehzahlStart(-this.GetComObjectValue<double>(ComObjectType.DREHZAHL), ForceMode);
                    break;

                case MovementMode.MoveRPMForward:
                    ReturnValue = this.Movement_DrehzahlStart(this.GetComObjectValue<double>(ComObjectType.DREHZAHL), ForceMode);
                    break;

                case MovementMode.StartReversingProcess:
                    ReturnValue = this.Movement_ReversierenStart();
                    break;

                case MovementMode.JogBackwards:
                    ReturnValue = this.Movement_JogBackward(ForceMode);
                    break;

                case MovementMode.JogForward:
                    ReturnValue = this.Movement_JogForward(ForceMode);
                    break;
            }

            // Common tail for the non-blocking cases and the two stop modes. For the stop modes
            // MovementStatus stays STOPPED as set by SendMovementStopToController. For every other
            // mode that reaches here, the status becomes STARTED, MovementActive is set true and
            // LastMovementSwitch is refreshed.
            LogEvent("Switching Movement: " + this.MovementMode.ToString() + " -> " + Movement.ToString(), (int)LogErrorCodes.MovementCommand, false, LogType.Info);
            this.MovementMode = Movement;
            if (Movement != MovementMode.NormalStop && Movement != MovementMode.NotAus)
            {
                this.MovementStatus = MovementStatus.STARTED;
                MovementActive = true;
                LastMovementSwitch = DateTime.UtcNow;
            }
            return ReturnValue;
        }

        /// <summary>
        /// sendet ein Stoppbefehl der Ausrichtung auf den Controller.
        /// </summary>
        /// <returns></returns>
        public async Task<LogErrorCodes> SendMovementStopToControllerAsync()
        {
            // Same wrapping as the movement command, applied to SendMovementStopToController.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SendMovementStopToController(); }).ConfigureAwait(false);
        }

        /// <summary>
        /// sendet ein Stoppbefehl der Ausrichtung auf den Controller.
        /// </summary>
        /// <returns></returns>
        public LogErrorCodes SendMovementStopToController()
        {
            // Reads a fresh status word from the controller, then issues the cancel write that
            // fits the movement recorded in MovementMode, so that field must still name the
            // running movement when this is called.
            uint statuswert = this.ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>(-1);

            switch (this.MovementMode)
            {
                case MovementMode.CalibrateMotor:
                    // Motor identification is stopped by writing 0 to IDENTCONTROL.
                    this.WriteComObject(ComObjectType.IDENTCONTROL, 0);
                    break;

                case MovementMode.CalibrateExtents:
                        MessfahrtStop(MovementStatus.STOPPED);
                    break;

                case MovementMode.StartReversingProcess:
                    // The 36 write is sent only while the ResetAktiv bit is set. If the bit is
                    // clear, nothing is written, but the status below still becomes STOPPED.
                    if ((statuswert & (uint)StatusWord.ResetAktiv) != 0) this.WriteComObject(ComObjectType.REGLERFREIGABE, 36u);
                    break;

                case MovementMode.StartReferencingProcess:
                case MovementMode.NoDriveReferencing:
                    // wenn Referenzfahrt noch aktiv: Reglerfreigabe auf Referenzabbruch setzen
                    if ((statuswert & (uint)StatusWord.Reset) != 0)
                    {
                        // The abort write is sent only while the Reset bit is set, and
                        // NULLIMPULSDISTANCE is then re-read, as at the normal end of both
                        // referencing modes.
                        this.WriteComObject(ComObjectType.REGLERFREIGABE, 38u);
                        ReadComObjectFromController_Internal(ComObjectType.NULLIMPULSDISTANCE);
                    }
                    break;

                case MovementMode.MoveToWaypoint:
                case MovementMode.NotDocumented:
                case MovementMode.JogBackwards:
                case MovementMode.JogForward:
                case MovementMode.MoveToPosition:
                    // Positioning and jog modes share the 37 write with the default branch.
                    this.WriteComObject(ComObjectType.REGLERFREIGABE, 37u);
                    break;

                case MovementMode.CalibrateMotorVoltage:
                case MovementMode.CalibrateAngleEncoder:
                    this.WriteComObject(ComObjectType.AUTOPARAM, 0);
                    break;

                case MovementMode.MoveBackwards:
                case MovementMode.MoveForward:
                case MovementMode.MoveTorqueBackwards:
                case MovementMode.MoveTorqueForward:
                case MovementMode.MoveRPMBackwards:
                case MovementMode.MoveRPMForward:
                    // Velocity and torque modes are stopped by zeroing both setpoints and writing
                    // the fixed values 1 and 16 to the selection matrices, not through
                    // REGLERFREIGABE.
                    this.WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
                    this.WriteComObject(ComObjectType.DREHZAHLSOLLWERT, 0);
                    this.WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 1);
                    this.WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 16);
                    break;

                default:
                    this.WriteComObject(ComObjectType.REGLERFREIGABE, 37u);
                    break;
            }

            // Local state is reset unconditionally, and OK is returned even if a write above
            // failed.
            this.MovementStatus = MovementStatus.STOPPED;
            MovementActive = false;

            return LogErrorCodes.OK;
        }

        #endregion Movement

        #region Encoder

        /// <summary>
        /// sendet ein Encoder-Kommando im Asynchronen Modus an den Absolut-Encoder.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SendEncoderCommandAsync(EncoderCommand cmd)
        {
            // Runs SendEncoderCommand through TaskConverter.ToTaskAsync without resuming on the
            // caller's context.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SendEncoderCommand(cmd)).ConfigureAwait(false);
        }

        /// <summary>
        /// sendet ein Encoder-Kommando an den Absolut-Encoder.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public LogErrorCodes SendEncoderCommand(EncoderCommand cmd)
        {
            // Commands are sent only when CurrentMotor has an absolute encoder. Otherwise
            // NoEncoderCommandIgnored is returned without any write, and SetZeroPoint gets that
            // code in its merged result.
            if (CurrentMotor.HasAbsoluteEncoder)
            {
                LogEvent("Send Encoder Command: " + cmd.ToString(), (int)LogErrorCodes.EncoderCommand, false, LogType.Info);
                // A 250 ms pause precedes the write, as in the device commands above that sleep
                // before acting.
                System.Threading.Thread.Sleep(250);
                return this.WriteComObject(ComObjectType.ENCODER_SENDCOMMAND, (int)cmd);
            }
            else return LogErrorCodes.NoEncoderCommandIgnored;
        }

        /// <summary>
        /// ergibt eine Referenzfahrt in den Limitswitch .
        /// successful values for posOffset2 = ( -? * ref_switch_pos ) +? 0,2
        /// for ref method 17 posOffset2 <= -(ref_switch_pos + 0,075), for 18 posOffset2 >= -(ref_switch_pos -+ 0,075)
        /// </summary>
        /// <param name="ZeroPointOffset">DIst of 0-crossing from switch position, averall range of this object must span exacly the normal range of motion</param>
        /// <param name="NewRefMethod">1 for positive swich check 17 or 2 for negative direction, 0 or option to not change</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetZeroPointAsync(double ZeroPointOffset, ReferenceMethod NewRefMethod, Boolean ForceMode = true)
        {
            // Runs SetZeroPoint through TaskConverter.ToTaskAsync with the same arguments.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetZeroPoint(ZeroPointOffset,NewRefMethod,ForceMode)).ConfigureAwait(false);
        }



        /// <summary>
        /// Sets the reference method, software end limits and reference offset from
        /// ZeroPointOffset, then runs referencing and waits up to 120000 ms for it. It then sends
        /// the encoder offset command and SaveData. Every step runs even after an earlier one
        /// fails, each code being handed to ExecuteAndMergeError together with result.
        /// </summary>
        public LogErrorCodes SetZeroPoint(double ZeroPointOffset, ReferenceMethod NewRefMethod, Boolean ForceMode = true)
        {
            LogErrorCodes result = LogErrorCodes.OK;
            var Endschalterdistanz = this.GetComObjectValue<double>(ComObjectType.USABLEDISTANCE);

            // The value returned by CalculateAndSetSecurityDistance is added into the reference
            // offset below.
            var dsmh = CalculateAndSetSecurityDistance();
            // Endschalter Methode einstellen in die, die Referenziert werden soll
            result = this.WriteComObject(ComObjectType.REFERENZMETHODE, (int)NewRefMethod);

            // g17 is true for the six listed methods whose names end in Pos. It changes only the
            // reference offset formula, because both branches compute the same end limits.
            var g17 = (
                NewRefMethod == ReferenceMethod.EndSwitchPos ||
                NewRefMethod == ReferenceMethod.EndSwitchZeroPulsePos ||
                NewRefMethod == ReferenceMethod.LimitStopPos ||
                NewRefMethod == ReferenceMethod.LimitStopZeroPulsePos ||
                NewRefMethod == ReferenceMethod.RefSwitchPos ||
                NewRefMethod == ReferenceMethod.RefSwitchZeroPulsePos
                );

            double swendswitchMaximumHValue = 0.0;
            double swendswitchMinimumHValue = 0.0;
            double offsetRefPosHValue = 0.0;

            // Example with Endschalterdistanz 100, ZeroPointOffset 10, tolerance T and security
            // distance d: MAXIMUMH is 90 + T and MINIMUMH is -10 - T in both branches, while
            // OFFSETREFPOSH is -90 - d for g17 methods and 10 + d otherwise.
            if (g17)
            {
                swendswitchMaximumHValue = Endschalterdistanz - ZeroPointOffset + TOLERANCEDISTANCE;
                swendswitchMinimumHValue = -ZeroPointOffset - TOLERANCEDISTANCE;
                offsetRefPosHValue = -Endschalterdistanz + ZeroPointOffset - dsmh;
            }
            else
            {
                swendswitchMaximumHValue = Endschalterdistanz - ZeroPointOffset + TOLERANCEDISTANCE;
                swendswitchMinimumHValue = -ZeroPointOffset - TOLERANCEDISTANCE;
                offsetRefPosHValue = ZeroPointOffset + dsmh;
            }

            // Both limits and then the offset are written before referencing starts, so the run
            // begins with the new values in place.
            ExecuteAndMergeError(ref result, this.WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, swendswitchMaximumHValue));
            ExecuteAndMergeError(ref result, this.WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, swendswitchMinimumHValue));

            ExecuteAndMergeError(ref result, this.WriteComObject(ComObjectType.OFFSETREFPOSH, offsetRefPosHValue));

            // CURRENTLY_SET has no case in StartReferencing's switch, so the method written above
            // is kept and only the configuration word is written before the run starts.
            ExecuteAndMergeError(ref result, this.StartReferencing(ReferenceDirection.CURRENTLY_SET, ForceMode));

            // Warte bis die Referenzfahrt fertig ist die damit verbundenen Schalter und Positionen gesetzt sind
            ExecuteAndMergeError(ref result, this.WaitForReferencingOnAndThenOff(120000));

            // Without an absolute encoder this step yields NoEncoderCommandIgnored rather than OK;
            // SaveData still follows.
            ExecuteAndMergeError(ref result, this.SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS));
            ExecuteAndMergeError(ref result, this.SendDeviceCommandToController(IlmuCmd.SaveData));

            return result;
        }

        #endregion Encoder

        #region Referencing

        /// <summary>
        /// Simple poll methode for referencing without use of threading
        /// </summary>
        /// <param name="_ReferenceDirection"></param>
        /// <returns></returns>
        public async Task<LogErrorCodes> StartReferencingAsync(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, Boolean ForceMode = true)
        {
            // Runs StartReferencing through TaskConverter.ToTaskAsync with the same arguments.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => StartReferencing(_ReferenceDirection, ForceMode)).ConfigureAwait(false);
        }

        /// <summary>
        /// Simple poll methode for referencing without use of threading
        /// </summary>
        /// <param name="_ReferenceDirection"></param>
        /// <returns></returns>
        public LogErrorCodes StartReferencing(ReferenceDirection _ReferenceDirection = ReferenceDirection.CURRENTLY_SET, Boolean ForceMode = true)
        {
            // Chooses the reference method from the direction, writes the configuration word and
            // starts the run without waiting for it to finish. Waiting is left to the caller, as
            // SetZeroPoint and the referencing movement modes do.
            LogErrorCodes result = LogErrorCodes.OK;

            switch(_ReferenceDirection)
            {
                case ReferenceDirection.POSITIVE:
                    // A non-zero PRODNOLIMITSWITCH value writes the plain method number, otherwise
                    // its negation: 18 or -18 for POSITIVE.
                    if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                        result = this.WriteComObject(ComObjectType.REFERENZMETHODE, 18);
                    else
                        result = this.WriteComObject(ComObjectType.REFERENZMETHODE, -18);
                    break;
                case ReferenceDirection.NEGATIVE:
                    // NEGATIVE follows the same rule with 17 and -17.
                    if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                        result = this.WriteComObject(ComObjectType.REFERENZMETHODE, 17);
                    else
                        result = this.WriteComObject(ComObjectType.REFERENZMETHODE, -17);
                    break;
                case ReferenceDirection.NO_MOVEMENT:
                    // NO_MOVEMENT always writes 34. Directions without a case write no method and
                    // leave result at OK.
                    result = this.WriteComObject(ComObjectType.REFERENZMETHODE, 34);
                    break;
            }
            /// erlaeubt Aufliegen der ReflistenSchalter liefert zum Teil andere setZero values
            ExecuteAndMergeError(ref result, this.WriteComObject(ComObjectType.SETCONFIGWORD, 0x0200)); // allow ref sw on LL

            // Whatever the method write returned, the configuration word and the start command are
            // still sent.
            ExecuteAndMergeError(ref result, Movement_ReferenzfahrtStart(ForceMode));

            return result;
        }

        #endregion Referencing

        #region DigitalOut

        public async Task<LogErrorCodes> SetDigitalOutputAsync(DigitalOut Which, bool Value)
        {
            // Runs SetDigitalOutput through TaskConverter.ToTaskAsync without resuming on the
            // caller's context.
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(()=>SetDigitalOutput(Which, Value)).ConfigureAwait(false);
        }

        #endregion DigitalOut
    }
}
