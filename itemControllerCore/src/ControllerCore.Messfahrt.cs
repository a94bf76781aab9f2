/*
 * Runs the Messfahrt and holds related drive helpers, all built on reads and writes of controller
 * ComObjects. Movement_DoMessfahrt is a state machine polled every 25 ms. It prepares the
 * controller, then makes three reference passes that alternate between the negative and the
 * positive end switch. It averages the travel latched in the last two passes, makes a final
 * reference run to the negative switch, and writes the derived total and usable distances and
 * software limits. MessfahrtStop ends the run from any step by clearing MessfahrtState and setting
 * AbortMessfahrt, and either change ends the polling loop. The torque checks, feed-constant
 * scaling and change-event broadcasts stand apart from that loop.
 */
using System;
using System.Linq;
using System.Resources;
using System.Threading;

using item.Translation;

using item.Logger;


namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        internal static int TRANSMISSION_TIMEOUT = 200; //ms
        internal static int CONNECT_TIMEOUT = 5000; //ms

        static obraVelData obraVels = null;

        /// <summary>
        /// TOLERANCEDISTANCE widens the software end-switch window written after a successful run.
        /// SECURITYDISTANCE_LIMITSWITCH is only the starting security distance, which Preparation
        /// replaces with the result of CalculateAndSetSecurityDistance.
        /// </summary>
        static double TOLERANCEDISTANCE = 5.0;
        static double SECURITYDISTANCE_LIMITSWITCH = 10.0;

        /// <summary>
        /// ForceMode lets the run switch the operating mode to Positioning instead of failing with
        /// MovementFailed_WrongMode. Normal loop ends return OK, and failures are reported through
        /// SetMovementStatus and LogEvent as well as the return code.
        /// </summary>
        LogErrorCodes Movement_DoMessfahrt(bool ForceMode)
        {
            try
            {
                // A second call while a run is active returns at once and leaves the running state
                // untouched.
                if (MessfahrtState != MessfahrtStep.None)
                    return LogErrorCodes.MessfahrtAlreadyStarted;

                // These two values are saved before anything is written, because Preparation
                // overwrites the filter time with 150 and may change the selector. They are
                // written back on the loop exit and on the error and timeout returns of the last
                // step.
                double ComObject_VergleichsschleppfehlerFilterzeit = GetComObjectValue<double>(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT);
                uint ComObject_Reglerfreigabeselector = GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);

                MessfahrtState = MessfahrtStep.RequestedStart;
                AbortMessfahrt = false;

                // These locals carry state across polling iterations and steps, so they must stay
                // outside the do-while.
                double DoneDistance = 0;
                double LastTMVal = 0;
                bool ReferenceFinished = false;
                bool ReturnToReferenceFinished = false;
                bool ReferenceFinished_WaitInputs = false;
                DateTime StepStartTS = DateTime.UtcNow;
                DateTime StepEndDetectTS = DateTime.UtcNow;
                DateTime LoopEndTS = DateTime.UtcNow;
                DateTime WaitInputsStartTS = DateTime.UtcNow;
                double HWEndSwitch0Pos = 0;
                double HWEndSwitch1Pos = 0;
                double HWRefSwitchPos = 0;
                double LastPosActual = 0;
                int Steps = 0;
                double Sum_PODiff = 0;
                int SummedSteps = 0;
                bool DistanceDecreasing = false;
                double LastSteppingDistance = 0;
                double SecurityDistance = SECURITYDISTANCE_LIMITSWITCH;

                do
                {
                    // Each iteration sleeps, reads fresh status, position and speed, and then
                    // advances the current step by at most one stage.
                    Thread.Sleep(25);

                    uint Inputs;
                    uint Config;
                    StatusWord StatusWord = (StatusWord)GetComObjectValue<uint>(ComObjectType.STATUSWORD);
                    double ActualSpeed;
                    // PreviousDistance keeps the last iteration's position so that the motion
                    // check below can move LastTMVal to it.
                    double PreviousDistance = DoneDistance;
                    DoneDistance = GetComObjectValue<double>(ComObjectType.POSACTUAL);
                    ActualSpeed = GetComObjectValue<double>(ComObjectType.SPEEDACTUAL);
                    // The axis counts as moving when the position has drifted more than 0.01 from
                    // LastTMVal while the speed magnitude exceeds 0.25. Each hit resets
                    // StepEndDetectTS, so TimeSinceStepStart below is the time the axis has been
                    // still, not the time since a step began.
                    double MovedDistance = Math.Abs(DoneDistance - LastTMVal);
                    if (MovedDistance > 0.01)
                    {
                        if (Math.Abs(ActualSpeed) > 0.25)
                        {
                            StepEndDetectTS = DateTime.UtcNow;
                            LastTMVal = PreviousDistance;
                        }
                    }
                    // StepStartTS is reset on every state change, so TimeSinceProcessStart is the
                    // time spent in the current step, not in the whole run.
                    double TimeSinceProcessStart = (DateTime.UtcNow - StepStartTS).TotalMilliseconds;
                    double TimeSinceStepStart = (DateTime.UtcNow - StepEndDetectTS).TotalMilliseconds;
                    double TimeSinceStepStop = (DateTime.UtcNow - LoopEndTS).TotalMilliseconds;
                    LoopEndTS = DateTime.UtcNow;

                    // The raw input word is shifted down by one. The DIGINREFSWITCH mask is
                    // shifted the same way later, so the bit positions used for the end and
                    // reference switches match.
                    Inputs = GetComObjectValue<uint>(ComObjectType.DIGITALINPUTS) >> 1;

                    // Once past Preparation, an inactive output stage stops the run with STOPPED.
                    // This break sits outside the switch, so it leaves the do-while, and the saved
                    // values are restored before OK is returned.
                    if (MessfahrtState > MessfahrtStep.Preparation && !StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                    {
                        MessfahrtStop(MovementStatus.STOPPED);
                        break;
                    }

                    switch (MessfahrtState)
                    {
                        #region Start measuring ride
                        // The first iteration only starts the Preparation timer.
                        case MessfahrtStep.RequestedStart:
                            //move to next state
                            MessfahrtState = MessfahrtStep.Preparation;
                            StepStartTS = DateTime.UtcNow;
                            break;
                        #endregion
                        #region Preparation
                        // Preparation makes one adjustment per poll, in this order: clear config
                        // bit 8, enable the output stage, ensure Positioning mode. Only when all
                        // three already hold are the run parameters written. Each adjustment is
                        // checked again on the next iteration.
                        case MessfahrtStep.Preparation:
                            Config = GetComObjectValue<uint>(ComObjectType.CONFIGWORD224);
                            if ((Config & (1 << 8)) != 0)
                            {
                                WriteComObject(ComObjectType.CONFIGWORD224, Config & ~(1u << 8));
                            }
                            else if (!StatusWord.HasFlag(StatusWord.EndstufeAktiv))
                            {
                                uint CurSelector = GetComObjectValue<uint>(ComObjectType.REGLERFREIGABESELECTOR);
                                // The enable is written directly only when the selector allows it:
                                // selector 1 with DIN 5 enabled, or selector 17. On the "BL"
                                // series the selector is switched to OnlyPC and the enable is
                                // retried on a later poll. In all other cases NOENABLE stops the
                                // loop, and the method still returns OK after the restore.
                                if ((CurSelector == 1 && IsDinEnabled(5)) || CurSelector == 17)
                                {
                                    WriteComObject(ComObjectType.REGLERFREIGABE, 1u); //switch UE on
                                    Thread.Sleep(500);
                                }
                                else if (CurrentController.Series == "BL" && CurSelector != 17)
                                {
                                    SetClearanceSelector(ReglerFreigabeSelector.OnlyPC);
                                }
                                else
                                {
                                    MessfahrtStop(MovementStatus.NOENABLE);
                                    LogEvent("DoMessfahrt - Unable to enable controller, please do so manually.", (int)LogErrorCodes.MessfahrtFailed_UnableToEnableController, true, LogType.Error);
                                }
                            }
                            else if (GetComObjectValue<uint>(ComObjectType.BETRIEBSART) != (uint)BetriebsArt.Positioning)
                            {
                                // Without ForceMode the wrong mode ends the run here and returns
                                // MovementFailed_WrongMode at once, before the restore at the end
                                // of the method.
                                if (!ForceMode)
                                {
                                    MessfahrtStop(MovementStatus.ERROR);
                                    return LogErrorCodes.MovementFailed_WrongMode;
                                }
                                WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.Positioning);
                                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
                            }
                            else
                            {
                                // The software limit window is opened to at least ±100000, or to
                                // twice the current position magnitude if that is larger. For
                                // example, a position of -70000 gives ±140000. The same range is
                                // written as the reference search range below.
                                double SWEndRange = Math.Max(100000, Math.Abs(GetComObjectValue<double>(ComObjectType.POSACTUAL)) * 2);
                                WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -SWEndRange);
                                WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, SWEndRange);

                                MessfahrtSpeed = GetComObjectValue<double>(ComObjectType.REFSPEED);
                                // From here on, SecurityDistance bounds the latched pass distance
                                // and sets the final reference offset and the limits.
                                SecurityDistance = CalculateAndSetSecurityDistance();

                                WriteComObject(ComObjectType.POSITIONPOINTER, 0x0102, ComObjectType.POSITIONSPEED, MessfahrtSpeed); //Pointer = 0x0102, refpoint reference position
                                
                                // Holding PointerAccessLocker keeps other code that takes the same
                                // lock from interleaving its writes with this block of
                                // pointer-addressed writes.
                                lock (PointerAccessLocker)
                                {
                                    WriteComObject(ComObjectType.POSITIONPOINTER, 0x0102, ComObjectType.POSITIONSPEED, MessfahrtSpeed); //Pointer = 0x0102, refpoint reference position
                                    WriteComObject(ComObjectType.POSITIONPOINTER, 0x0100, ComObjectType.POSITIONCONTROLWORD, 0); 
                                    WriteComObject(ComObjectType.POSITIONENDH, 100.0);
                                    WriteComObject(ComObjectType.POSITIONSPEED, MessfahrtSpeed);
                                    WriteComObject(ComObjectType.POSITIONENDSPEED, 0.0);
                                    WriteComObject(ComObjectType.POSITIONACCEL, 1000.0);
                                    WriteComObject(ComObjectType.POSITIONDECEL, 1000.0);
                                    WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, 0.0);
                                    WriteComObject(ComObjectType.POSITIONRUCKFREI, 5);
                                    WriteComObject(ComObjectType.POSITIONCONTROLWORD2, 0);
                                    WriteComObject(ComObjectType.REFSUCHBEREICHH, SWEndRange);
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, 150); //important! Otherwise driving the rail will result in an error
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, -5.0);
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, 5.0);
                                }

                                // This break skips the Preparation timeout below, so that timeout
                                // only applies while adjustments are still pending.
                                MessfahrtState = MessfahrtStep.StartRefPass;
                                StepStartTS = DateTime.UtcNow;
                                break;
                            }
                            // If Preparation has not finished within 1000 ms of entering the step,
                            // the run stops with NOSWITCH.
                            if (TimeSinceProcessStart > 1000)
                            {
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent("DoMessfahrt - Timeout while preparing the operation. Unable to set values.", (int)LogErrorCodes.MessfahrtTimeout, true, LogType.Error);

                            }
                            break;
                        #endregion
                        #region Start ref/rtz movement to switch
                        // Passes with even Steps (0 and 2) reference toward the negative end
                        // switch with an offset of +1.0. The odd pass (1) references toward the
                        // positive switch with -1.0. PRODNOLIMITSWITCH decides which sign of the
                        // method number is written.
                        case MessfahrtStep.StartRefPass:
                            WriteComObject(ComObjectType.SETCONFIGWORD, 0x0200);
                            if (Steps % 2 == 0)
                            {
                                WriteComObject(ComObjectType.OFFSETREFPOSH, 1.0);
                                if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                                    WriteComObject(ComObjectType.REFERENZMETHODE, 17); //NegativeEndSwitch, direction down
                                else
                                    WriteComObject(ComObjectType.REFERENZMETHODE, -17); //NegativeEndSwitch, direction down
                            }
                            else
                            {
                                WriteComObject(ComObjectType.OFFSETREFPOSH, -1.0);
                                if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                                    WriteComObject(ComObjectType.REFERENZMETHODE, 18); //PositiveEndSwitch, direction up
                                else
                                    WriteComObject(ComObjectType.REFERENZMETHODE, -18); //PositiveEndSwitch, direction up
                            }
                            // The per-pass trackers are reset here. Setting StepEndDetectTS to
                            // MinValue makes TimeSinceStepStart huge until new motion is seen, so
                            // motion from the previous pass can't satisfy the 500 ms start test.
                            LastPosActual = 0.0;
                            DistanceDecreasing = false;
                            LastSteppingDistance = double.MaxValue;
                            ReferenceFinished = false;
                            ReturnToReferenceFinished = false;
                            StepEndDetectTS = DateTime.MinValue;
                            Movement_ReferenzfahrtStart(ForceMode);
                            MessfahrtState = MessfahrtStep.WaitForRefCompletion;
                            StepStartTS = DateTime.UtcNow;
                            break;
                        #endregion
                        #region Wait for ref finish
                        // This step has three sub-phases, selected by two flags. With neither set,
                        // it waits for the reference run to be seen starting. With
                        // ReferenceFinished set, it samples position and inputs until the run
                        // ends. With ReturnToReferenceFinished set, it books the pass and picks
                        // the next step.
                        case MessfahrtStep.WaitForRefCompletion:
                            if (!ReferenceFinished && !ReturnToReferenceFinished)
                            {
                                // The start is accepted when the status reports an active
                                // reference run, when motion was seen in the last 500 ms, or after
                                // 1500 ms in the step. The step therefore moves on even if polling
                                // never sees the active flag.
                                if (StatusWord.HasFlag(StatusWord.ReferenceFahrtAktiv) || (TimeSinceStepStart < 500) || TimeSinceProcessStart > 1500)
                                {
                                    ReferenceFinished = true;
                                    ReferenceFinished_WaitInputs = false;
                                    StepEndDetectTS = DateTime.UtcNow;
                                }
                            }
                            else if (!ReturnToReferenceFinished)
                            {
                                //From START to END of Ref we persistently analyze the measured range
                                //graph:
                                //START OF REF
                                //   ___                                             ____
                                //     \                                            /
                                //  ____\_________________________________________/_____
                                //MEASURED RANGE OVER TIME                              
                                //                            ^^^^^^^^^^^              

                                double CurrDistance = Math.Abs(DoneDistance);

                                // LastPosActual holds the peak position magnitude of the pass. The
                                // first sample below the peak sets DistanceDecreasing, which stays
                                // set for the rest of the pass.
                                if (CurrDistance >= LastPosActual)
                                {
                                    LastPosActual = CurrDistance;
                                    LastSteppingDistance = CurrDistance;
                                }
                                else
                                {
                                    DistanceDecreasing = true;
                                }

                                if (DistanceDecreasing == true)
                                {
                                    // Once the distance is falling, the smallest magnitude that
                                    // stays above SecurityDistance and above half the peak is
                                    // latched. For example, with a peak of 1200 and a security
                                    // distance of 10, the samples 1100, 900, 650 and 590 latch
                                    // 650. The value 590 is rejected because it is below 600.
                                    if (CurrDistance < LastSteppingDistance && CurrDistance > SecurityDistance && CurrDistance > (LastPosActual * 0.5))
                                    {
                                        //this is in limits of measured reference range till the switch arrived
                                        LastSteppingDistance = CurrDistance; //we storage the smallest range(like an latch)
                                    }
                                }

                                // Edges are found by comparing with LastInputs from the previous
                                // poll. A falling edge on bit 6 records the position as
                                // HWEndSwitch0Pos, and every pass that sees the edge overwrites
                                // the value.
                                int InputMask = (1 << 6); //end switch negativ
                                if ((Inputs & InputMask) != (LastInputs & InputMask))
                                {
                                    if ((Inputs & InputMask) == 0)
                                    {
                                        HWEndSwitch0Pos = DoneDistance;
                                    }
                                }

                                // A rising edge on bit 7 records HWEndSwitch1Pos. As with bit 6,
                                // the last pass that sees the edge wins.
                                InputMask = (1 << 7); //end switch positiv
                                if ((Inputs & InputMask) != (LastInputs & InputMask))
                                {
                                    if ((Inputs & InputMask) != 0)
                                    {
                                        HWEndSwitch1Pos = DoneDistance;
                                    }
                                }

                                // The reference-switch mask comes from DIGINREFSWITCH, shifted
                                // like Inputs, and a rising edge on it records HWRefSwitchPos.
                                InputMask = GetComObjectValue<int>(ComObjectType.DIGINREFSWITCH) >> 1;  //ref switch -> P6.0

                                if ((Inputs & InputMask) != (LastInputs & InputMask))
                                {
                                    if ((Inputs & InputMask) != 0)
                                    {
                                        HWRefSwitchPos = DoneDistance;
                                    }
                                }

                                // After the active flag drops, the wait timer starts once. The
                                // pass ends when the axis has been still for over 250 ms, or after
                                // 10 s since the flag dropped even if the axis is still moving.
                                if (!StatusWord.HasFlag(StatusWord.ReferenceFahrtAktiv))
                                {
                                    if (!ReferenceFinished_WaitInputs)
                                    {
                                        ReferenceFinished_WaitInputs = true;
                                        WaitInputsStartTS = DateTime.UtcNow;
                                    }

                                    if (TimeSinceStepStart > 250 || (DateTime.UtcNow - WaitInputsStartTS).TotalMilliseconds > 10000)
                                    {
                                        ReferenceFinished = false;
                                        ReturnToReferenceFinished = true;
                                    }
                                }
                            }
                            else
                            {
                                if (Math.Abs(DoneDistance) > LastPosActual)
                                    LastPosActual = Math.Abs(DoneDistance);

                                if (!HasError)
                                {
                                    // Pass 0 is not added to the sum. Passes 1 and 2 each add the
                                    // latched distance plus 2, so SummedSteps is 2 when Steps
                                    // reaches 3. For example, latched values of 650 and 654 give
                                    // Sum_PODiff = 652 + 656 = 1308.
                                    if (Steps > 0)
                                    {
                                        //summarize done distance
                                        Sum_PODiff += LastSteppingDistance + 2; //for each passing = backward search + additional 2mm
                                        SummedSteps++;
                                    }

                                    Steps++;
                                    if (Steps < 3)
                                        MessfahrtState = MessfahrtStep.StartRefPass;
                                    else
                                        MessfahrtState = MessfahrtStep.StartReturnToNegativeLimit;

                                    StepStartTS = DateTime.UtcNow;
                                    // This break skips the stall timeout below for this iteration.
                                    break;
                                }
                                else
                                {
                                    // HasError stops the run with ERROR, and the loop ends after
                                    // this iteration.
                                    MessfahrtStop(MovementStatus.ERROR);
                                }

                            }

                            // The stall timeout needs both no motion for 2000 ms and 2000 ms in
                            // the step. While the start sub-phase still shows the MinValue
                            // timestamp, only the step time counts, and the 1500 ms rule above
                            // normally moves on first.
                            if (TimeSinceStepStart > 2000 && TimeSinceProcessStart > 2000)
                            {
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent("DoMessfahrt - Timeout while waiting for RefPositive completion.", (int)LogErrorCodes.MessfahrtTimeout, true, LogType.Error);
                            }
                            break;
                        #endregion
                        #region return to negative limit switch
                        // The final reference run always goes toward the negative end switch. It
                        // uses SecurityDistance as the offset instead of ±1.0, and no positions or
                        // inputs are sampled while it runs.
                        case MessfahrtStep.StartReturnToNegativeLimit:
                            WriteComObject(ComObjectType.OFFSETREFPOSH, SecurityDistance); //Moves to limit switch + X
                            WriteComObject(ComObjectType.SETCONFIGWORD, 0x0200);

                            if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>(-1) != 0)
                                WriteComObject(ComObjectType.REFERENZMETHODE, 17); //NegativeEndSwitch, direction down
                            else
                                WriteComObject(ComObjectType.REFERENZMETHODE, -17); //NegativeEndSwitch, direction down

                            ReferenceFinished = false;
                            ReturnToReferenceFinished = false;
                            StepEndDetectTS = DateTime.MinValue;
                            Movement_ReferenzfahrtStart(ForceMode);
                            MessfahrtState = MessfahrtStep.WaitForNegativeLimitAndCleanup;
                            StepStartTS = DateTime.UtcNow;
                            break;

                        case MessfahrtStep.WaitForNegativeLimitAndCleanup:
                            // Start and end are detected exactly as in WaitForRefCompletion.
                            if (!ReferenceFinished && !ReturnToReferenceFinished)
                            {
                                if (StatusWord.HasFlag(StatusWord.ReferenceFahrtAktiv) || (TimeSinceStepStart < 500) || TimeSinceProcessStart > 1500)
                                {
                                    ReferenceFinished = true;
                                    ReferenceFinished_WaitInputs = false;
                                    StepEndDetectTS = DateTime.UtcNow;
                                }
                            }
                            else if (!ReturnToReferenceFinished)
                            {
                                if (!StatusWord.HasFlag(StatusWord.ReferenceFahrtAktiv))
                                {
                                    if (!ReferenceFinished_WaitInputs)
                                    {
                                        ReferenceFinished_WaitInputs = true;
                                        WaitInputsStartTS = DateTime.UtcNow;
                                    }

                                    if (TimeSinceStepStart > 250 || (DateTime.UtcNow - WaitInputsStartTS).TotalMilliseconds > 10000)
                                    {
                                        ReferenceFinished = false;
                                        ReturnToReferenceFinished = true;
                                    }
                                }
                            }
                            else
                            {
                                SetDefaultTippSpeed();

                                // Reaching this point requires three completed passes, so the
                                // divisor is 2. With Sum_PODiff 1308 and SecurityDistance 10, the
                                // total is 654 and the usable distance is 654 - 20 = 634.
                                double TotalDistance_mm = Sum_PODiff / SummedSteps;
                                double UsableDistance_mm = TotalDistance_mm - (SecurityDistance * 2);

                                // Nothing is written unless there is no error and the usable
                                // distance is positive. For example, a security distance of 400 on
                                // a total of 654 gives -146, and the run aborts.
                                if (!HasError && UsableDistance_mm > 0)
                                {
                                    WriteComObject(ComObjectType.TOTALDISTANCE, TotalDistance_mm);
                                    WriteComObject(ComObjectType.USABLEDISTANCE, UsableDistance_mm);
                                    WriteComObject(ComObjectType.HWENDSWITCH0, HWEndSwitch0Pos);
                                    WriteComObject(ComObjectType.HWENDSWITCH1, HWEndSwitch1Pos);
                                    WriteComObject(ComObjectType.HWREFSWITCH, HWRefSwitchPos);

                                    // In the example, the minimum limit becomes -5 and the maximum
                                    // becomes 634 - 10 + 5 = 629. The reference search range is
                                    // then set to 754.
                                    WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, 0.0 - TOLERANCEDISTANCE); //swend0 minus tollerance
                                    WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, UsableDistance_mm - SecurityDistance + TOLERANCEDISTANCE); //swend1 
                                    WriteComObject(ComObjectType.REFSUCHBEREICHH, TotalDistance_mm + 100);
                                    SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS);

                                    // After NORMALEND the loop condition fails, so the restore and
                                    // the OK return below the loop complete the run.
                                    MessfahrtStop(MovementStatus.NORMALEND);
                                    StepStartTS = DateTime.UtcNow;
                                    LogEvent($"DoMessfahrt - Completed with {CurrentErrorCodes.Count} errors.", (int)LogErrorCodes.OK, true, LogType.Success);
                                    break;
                                }
                                else
                                {
                                    // The abort path restores the saved values itself because it
                                    // returns without reaching the code below the loop.
                                    string ErrorStrings = string.Join(" | ", CurrentErrorCodes);
                                    LogEvent($"DoMessfahrt - Aborted with {CurrentErrorCodes.Count} errors and UsableDistance of {UsableDistance_mm.ToString("0.0")}{(string.IsNullOrWhiteSpace(ErrorStrings) ? "" : " Error: " + ErrorStrings)}", (int)LogErrorCodes.MessfahrtFailed, true, LogType.Error);
                                    MessfahrtStop(MovementStatus.ERROR);

                                    //Restore old values
                                    WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, ComObject_VergleichsschleppfehlerFilterzeit);
                                    SetClearanceSelector((ReglerFreigabeSelector)ComObject_Reglerfreigabeselector);

                                    return LogErrorCodes.MovementAbortedForError;
                                }
                            }

                            // This is the same stall timeout as in the pass step, but here it
                            // restores the saved values and returns MessfahrtTimeout itself.
                            if (TimeSinceStepStart > 2000 && TimeSinceProcessStart > 2000)
                            {
                                MessfahrtStop(MovementStatus.NOSWITCH);
                                LogEvent("DoMessfahrt - Timeout while waiting for ReturnToZero completion.", (int)LogErrorCodes.MessfahrtTimeout, true, LogType.Error);

                                //Restore old values
                                WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, ComObject_VergleichsschleppfehlerFilterzeit);
                                SetClearanceSelector((ReglerFreigabeSelector)ComObject_Reglerfreigabeselector);

                                return LogErrorCodes.MessfahrtTimeout;
                            }

                            break;
                            #endregion
                    }
                    // LastInputs is kept outside the method and updated on every poll, including
                    // steps that check no edges. Edges are therefore only ever between consecutive
                    // polls.
                    LastInputs = Inputs;
                }
                while (MessfahrtState != MessfahrtStep.None && !AbortMessfahrt);

                //Restore old values
                WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, ComObject_VergleichsschleppfehlerFilterzeit);
                SetClearanceSelector((ReglerFreigabeSelector)ComObject_Reglerfreigabeselector);

                return LogErrorCodes.OK;
            }
            catch (Exception ex)
            {
                // Writes 2 to REGLERFREIGABE, the same value CheckDrehmoment uses to stop, then
                // marks the run as ended by exception and clears the movement flags.
                WriteComObject(ComObjectType.REGLERFREIGABE, 2u);

                MessfahrtStop(MovementStatus.EXCEPTION);
                MovementMode = MovementMode.NormalStop;
                MovementActive = false;
                LogEvent("DoMessfahrt - Aborted due to exception!", (int)LogErrorCodes.MessfahrtAbortedForException, true, LogType.Error, ex);
                return LogErrorCodes.MovementAbortedForException;
            }
        }

        /// <summary>
        /// Setting both AbortMessfahrt and MessfahrtState = None makes the do-while end after the
        /// current iteration, whichever step called this.
        /// </summary>
        private void MessfahrtStop(MovementStatus Status)
        {
            AbortMessfahrt = true;
            SetMovementStatus(Status);
            MessfahrtState = MessfahrtStep.None;

            //Cleanup error
            uint CurStatusword = GetComObjectValue<uint>(ComObjectType.STATUSWORD);
            // If the status word shows the Reset bit, 38 is written to REGLERFREIGABE as the error
            // cleanup.
            if ((CurStatusword & (uint)StatusWord.Reset) != 0)
                WriteComObject(ComObjectType.REGLERFREIGABE, 38u);
        }

        /// <summary>
        /// Only acts while the torque setpoint read from the controller is 0. If the speed
        /// magnitude is at least 60 and has risen since the last call, it records the direction
        /// (VerticalDirection is true for negative speed) and stops. For example, 70 then 80 stops
        /// the drive, and 90 then 80 does not. The method always returns OK.
        /// </summary>
        private LogErrorCodes CheckDrehmoment()
        {
            double Soll = ReadComObjectFromController_Internal(ComObjectType.DREHMOMENTSOLLWERT).GetValue<double>(-1);
            if (Soll == 0)
            {
                double Ist = ReadComObjectFromController_Internal(ComObjectType.SPEEDACTUAL).GetValue<double>(-1);
                double IstAbs = Math.Abs(Ist);
                if (IstAbs >= 60)
                {
                    if (LastActualSpeed >= 0 && IstAbs > LastActualSpeed && IstAbs >= 0)
                    {
                        VerticalDirection = Ist < 0;
                        WriteComObject(ComObjectType.REGLERFREIGABE, 2u); //stop
                    }
                }
                // The magnitude is stored for comparison on the next call, but only when the
                // setpoint was 0.
                LastActualSpeed = IstAbs;
            }
            return LogErrorCodes.OK;
        }

        /// <summary>
        /// Puts the controller in torque mode, unless ForceMode is false and the mode differs, in
        /// which case it returns MovementFailed_WrongMode. It routes the torque setpoint through
        /// selector A and configures the speed limit from DREHZAHLGRENZE. Finally it switches the
        /// output stage on if the STATUSWORD entry in ComObjects shows it inactive.
        /// </summary>
        private LogErrorCodes DrehmomentPrepare(bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>(-1) != (uint)BetriebsArt.ControlledByTorque)
            {
                if (!ForceMode)
                    return LogErrorCodes.MovementFailed_WrongMode;

                WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.ControlledByTorque);
                WaitForOperatingModeToggle(500, BetriebsArt.ControlledByTorque);
            }

            ComObject TempObj;
            TempObj = Get(ComObjectType.TORQUESELECTORA); //Drehmomentselector
            TempObj.SetValue(1, false); //Externer Drehmomentsollwert
            SendComObjectToController_Internal(TempObj);
            // A nonzero DREHZAHLGRENZE selects matrix 18 and selector B, and the limit is written
            // as the speed setpoint. A zero limit writes a speed setpoint of 0 and matrix 16.
            if (ComObjects[ComObjectType.DREHZAHLGRENZE].GetValue<double>(-1) != 0)
            {
                if (Get(ComObjectType.TORQUESELECTIONMATRIX).GetValue<int>(-1) != 18)
                    WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 18); //M'=C*M+C1*Drehzahlbegr.
                WriteComObject(ComObjectType.REFMUX10, 3);
                TempObj = Get(ComObjectType.TORQUESELECTORB); //Drehmomentselector
                TempObj.SetValue(0, false); //B Ext. Drehzahlgrenzwert
                SendComObjectToController_Internal(TempObj);
                double NewValue = ComObjects[ComObjectType.DREHZAHLGRENZE].GetValue<double>(-1);
                // The limit takes the sign of SollDrehmoment. For example, a limit of 300 with a
                // negative torque writes -300.
                if (SollDrehmoment < 0)
                    NewValue = -NewValue;
                WriteComObject(ComObjectType.DREHZAHLSOLLWERT, NewValue);
            }
            else
            {
                WriteComObject(ComObjectType.DREHZAHLSOLLWERT, 0); //Interner Drehzahlgrenzwert 0
                WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 16); //M' = M
            }
            //Check if Ue is on
            if ((ComObjects[ComObjectType.STATUSWORD].GetValue<uint>(-1) & (uint)StatusWord.EndstufeAktiv) == 0)
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u); //Ue on

            return LogErrorCodes.OK;
        }

        /// <summary>
        /// Writes 1/TotalFeedConstant as a numerator/divisor pair for position, and the same ratio
        /// times 60 for speed and acceleration. A TotalFeedConstant of 0 is first replaced by 100,
        /// and that replacement is stored in the field.
        /// </summary>
        private void WriteTotalFeedConstant()
        {
            if (TotalFeedConstant == 0)
                TotalFeedConstant = 100;

            int Numerator, Divisor;
            // A whole value uses 1/N exactly. For example, 5 writes numerator 1 and divisor 5.
            if (TotalFeedConstant - (int)TotalFeedConstant == 0)
            {
                Numerator = 1;
                Divisor = (int)TotalFeedConstant;
            }
            else
            {
                // A fractional value is scaled over 10,000,000 and truncated. For example, 12.5
                // gives 800000/10000000, which equals 1/12.5.
                Numerator = (int)(10000 * 1000 / TotalFeedConstant);
                Divisor = (10000 * 1000);
            }
            WriteComObject(ComObjectType.POSNUMERATOR, Numerator);
            WriteComObject(ComObjectType.POSDIVISOR, Divisor);
            // The speed and acceleration numerators are the position numerator times 60, for
            // example 1 becomes 60 and 800000 becomes 48000000, with the same divisor.
            Numerator = Numerator * 60;
            WriteComObject(ComObjectType.SPEEDNUMERATOR, Numerator);
            WriteComObject(ComObjectType.SPEEDDIVISOR, Divisor);
            WriteComObject(ComObjectType.ACCELNUMERATOR, Numerator);
            WriteComObject(ComObjectType.ACCELDIVISOR, Divisor);
        }

        internal void CalculateTotalFeedConstant()
        {
            // A nonzero MOTIONTYPE gives the feed constant divided by the gear reduction, for
            // example 100 / 4 = 25. Otherwise the value is 1.
            TotalFeedConstant = Get(ComObjectType.MOTIONTYPE).GetValue<uint>(-1) != 0 ? (CurrentILMU.FeedConstant / CurrentGearbox.GearReduction) : 1L;
        }

        /// <summary>
        /// Raises a change event for every ComObject with a position, speed, acceleration or
        /// rotor-angle output unit, and for the two SCALEAOUT objects. No values are written.
        /// </summary>
        void UpdateMotionObjects()
        {
            foreach (ComObject Entry in ComObjects.Values)
            {
                if (Entry.ID == ComObjectType.SCALEAOUT0 || Entry.ID == ComObjectType.SCALEAOUT1 || Entry.OutUnitType == ComUnitType.POS || Entry.OutUnitType == ComUnitType.POSH || Entry.OutUnitType == ComUnitType.POSMM || Entry.OutUnitType == ComUnitType.ACCEL || Entry.OutUnitType == ComUnitType.SPEEDMMS || Entry.OutUnitType == ComUnitType.SPEED || Entry.OutUnitType == ComUnitType.ROTORANGLE1000)
                {
                    RaiseComObjectChangedEvent(Entry);
                }
            }
        }
        /// <summary>
        /// Raises a change event for every ComObject with a torque, torque-scale or torque-change
        /// output unit. No values are written.
        /// </summary>
        void UpdateTorqueObjects()
        {
            foreach (ComObject Entry in ComObjects.Values)
            {
                if (Entry.OutUnitType == ComUnitType.TORQUE || Entry.OutUnitType == ComUnitType.TORQUESCALE || Entry.OutUnitType == ComUnitType.TORQUECHANGE)
                {
                    RaiseComObjectChangedEvent(Entry);
                }
            }
        }
    }
}
