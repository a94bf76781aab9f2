using System;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using log4net;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Interface Methods



        /// <summary>
        /// Calculate all required ComObject Values for a given LMU
        /// </summary>
        /// <param name="data">The LMU</param>
        private void CalculateLinearMotionUnitData(LinearUnitData data)
        {
            // The unit data is stored as a clone before the feed constant is derived, so later
            // edits to the caller's object do not change the stored state.
            this.CurrentILMU = data.Clone();
            CalculateTotalFeedConstant();

            // Drehzahl
            this.Set(ComObjectType.REFSPEED, data.LinearIdentSpeed);

            // Geschwindigkeitsparameter für Endstufe
            this.Set(ComObjectType.SPEEDCONTROLGAIN, data.SpeedControlGain);
            this.Set(ComObjectType.SPEEDCONTROLTIME, data.SpeedControlTime);

            // Lageparameter für Endstufe
            this.Set(ComObjectType.POSCONTROLGAIN, data.PositionControlGain);
            this.Set64(ComObjectType.POSCONTROLDEADRANGEPOSH, data.PositionControlDeadRange);
            // The dead range is symmetric: the negative bound is the negated positive value.
            this.Set64(ComObjectType.POSCONTROLDEADRANGENEGH, -data.PositionControlDeadRange);

            // Schleppfehlergrenze für Ausführungskern
            this.Set64(ComObjectType.SCHLEPPFEHLERGRENZEH, data.MaximumFollowingError);

            // Software-Endschalter
            this.Set64(ComObjectType.SWENDSWITCHMINIMUMH, data.MinimumPosition);
            this.Set64(ComObjectType.SWENDSWITCHMAXIMUMH, data.MaximumPosition);

            // Drehzahl und Verzögerungsrampen für Ausführerkern
            // Positionierung in beide Richtungen als auch allgemeines beschleunigen (Bsp Reversierung) verwenden diese Werte
            this.Set(ComObjectType.DREHZAHLACCELPOS, data.MaximumAcceleration);
            // The same maximum acceleration serves as both acceleration and deceleration in both
            // directions.
            this.Set(ComObjectType.DREHZAHLDECELPOS, data.MaximumAcceleration);
            this.Set(ComObjectType.DREHZAHLACCELNEG, data.MaximumAcceleration);
            this.Set(ComObjectType.DREHZAHLDECELNEG, data.MaximumAcceleration);

            // A non-zero limit-switch product number selects the fixed limit-switch distance.
            // Otherwise the unit's own SecurityDistance is used.
            if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>() != 0)
            {
                this.Set(ComObjectType.SECURITYDISTANCE, ControllerCore.SECURITYDISTANCE_LIMITSWITCH);
            }
            else
            {                
                // Sicherheitsabstand zu den internen Schaltpunkten oder den HardwareEndschaltern
                if (data != null)
                {
                    this.Set(ComObjectType.SECURITYDISTANCE, data.SecurityDistance);
                }
                else
                {
                    this.Set(ComObjectType.SECURITYDISTANCE, ControllerCore.SECURITYDISTANCE_LIMITSWITCH);
                }
            }
            // Synchronize changed motionobjects already
            this.UpdateMotionObjects();

            // Listeners receive a clone, so they cannot change CurrentILMU through the event
            // argument.
            LMUChanged?.Invoke(this, this.CurrentILMU.Clone());
        }

        /// <summary>
        /// Load all temperature sensor settings from local file and calculate correct ComObject values
        /// </summary>
        /// <param name="TempSensorProductNumber">The TempSensor to load</param>
        private void LoadTempSensorData(int TempSensorProductNumber)
        {
            var tsd = GetTempSensorData(TempSensorProductNumber);
            if (tsd != null)
            {
                this.CalculateTempSensorData(tsd);
                // TempSensorChanged is raised with null when no sensor data is found for the
                // product number.
                UpdateCurrentTempSensorObject();
            }
            else this.TempSensorChanged?.Invoke(this, null);
        }

        private void UpdateCurrentTempSensorObject()
        {
        }
        /// <summary>
        /// Write a TempSensor and all included TempPoints directly to the controller
        /// </summary>
        /// <param name="data">The TempSensor</param>
        private void WriteTempSensor(TempSensorData data)
        {
            this.CurrentTempSensor = data.Clone();
            // The product number is written before the control bits and resistances.
            WriteComObject(ComObjectType.PRODNOTEMPSENSOR, data.ProductNumber);
            uint val = this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            if (!data.IsLinear)
            {
                // flag for temp sensor
                val &= ~(7u << 17);
                val |= (1u << 16);
            }
            else
            {
                // flag for lin sensor
                val &= ~(0xFu << 16);
            }
            WriteComObject(ComObjectType.IOHCONTROLBITS, val);
            WriteComObject(ComObjectType.TEMPRES25, data.Resistance25);
            WriteComObject(ComObjectType.TEMPRES100, data.Resistance100);
            WriteComObject(ComObjectType.TEMPRESBREAK, data.WireBreak);
            WriteComObject(ComObjectType.TEMPRESSHORT, data.ShortCircuit);

            // All MAXTEMPPOINTS entries are written, so TempCurve must hold at least that many
            // points.
            for (int i = 0; i < TempSensorData.MAXTEMPPOINTS; i++)
            {
                // The pointer write and the entry writes form one indexed access. The lock keeps
                // another thread from moving the pointer between them.
                lock (PointerAccessLocker)
                {
					WriteComObject(ComObjectType.TEMPCURVEPOINTER, i, ComObjectType.TEMPCURVEENTRY_R, data.TempCurve[i].CurveResistance);
                    WriteComObject(ComObjectType.TEMPCURVEPOINTER, i, ComObjectType.TEMPCURVEENTRY_T, data.TempCurve[i].CurveTemperature);
                }
            }
            this.TempSensorChanged?.Invoke(this, this.CurrentTempSensor.Clone());
        }
        /// <summary>
        /// Calculate correct ComObject values for a temperature sensor
        /// </summary>
        /// <param name="data">The TempSensor</param>
        private void CalculateTempSensorData(TempSensorData data)
        {
            this.CurrentTempSensor = data.Clone();
            uint val = this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            // Unlike WriteTempSensor, this only toggles bit 16 and leaves bits 17 to 19 as they
            // were.
            if (!data.IsLinear) val |= (1u << 16);
            else val &= ~(1u << 16);
            this.Set(ComObjectType.IOHCONTROLBITS, val);
            this.Set(ComObjectType.TEMPRES25, data.Resistance25);
            this.Set(ComObjectType.TEMPRES100, data.Resistance100);
            this.Set(ComObjectType.TEMPRESBREAK, data.WireBreak);
            this.Set(ComObjectType.TEMPRESSHORT, data.ShortCircuit);
            // Only curve point 0 is staged here, through pointer 0. The remaining points are
            // written only by WriteTempSensor.
            this.Set(ComObjectType.TEMPCURVEPOINTER, 0);
            this.Set(ComObjectType.TEMPCURVEENTRY_R, data.TempCurve[0].CurveResistance);
            this.Set(ComObjectType.TEMPCURVEENTRY_T, data.TempCurve[0].CurveTemperature);
            this.TempSensorChanged?.Invoke(this, this.CurrentTempSensor.Clone());
        }


        /// <summary>
        /// Load all limit switch settings from local file and calculate correct ComObject values
        /// </summary>
        /// <param name="LimitSwitchProductNumber">The limit switch to load</param>
        private void LoadLimitSwitchData(int LimitSwitchProductNumber)
        {
            var lsd = GetLimitSwitchData(LimitSwitchProductNumber);
            if (lsd != null)
            {
                this.CalculateLimitSwitchData(lsd);
            }
            else this.LimitSwitchChanged?.Invoke(this, null);
        }

        private void UpdateCurrentLimitSwitchObject()
        {
        }

        /// <summary>
        /// Write a LimitSwitch directly to the controller
        /// </summary>
        /// <param name="data">The LimitSwitch</param>
        private void WriteLimitSwitch(LimitSwitchData data)
        {
            this.CurrentLimitSwitch = data.Clone();
            WriteComObject(ComObjectType.PRODNOLIMITSWITCH, data.ProductNumber);
            uint val = this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            // Opener
            if (data.IsOpener) val = item.ControllerCore.Bit.Set(val, 2);
            // Closer
            else val = item.ControllerCore.Bit.Unset(val, 2);
            WriteComObject(ComObjectType.IOHCONTROLBITS, val);
            this.LimitSwitchChanged?.Invoke(this, this.CurrentLimitSwitch.Clone());

        }
        private void CalculateLimitSwitchData(LimitSwitchData data)
        {
            this.CurrentLimitSwitch = data.Clone();
            uint val =  this.Get(ComObjectType.IOHCONTROLBITS).GetValue<uint>();
            // Opener
            if (data.IsOpener) val = item.ControllerCore.Bit.Set(val, 2);
            // Closer
            else val = item.ControllerCore.Bit.Unset(val, 2);
            this.Set(ComObjectType.IOHCONTROLBITS, val);
            this.LimitSwitchChanged?.Invoke(this, this.CurrentLimitSwitch.Clone());
        }

        /// <summary>
        /// Enforce NoPositioning mode without reference position
        /// </summary>
        /// <returns>If something was changed</returns>
        private bool ForceNoPositioningWithoutReference()
        {
            // 1 << 19 = 524288. Only this bit is OR-ed in, so the other bits of the config word
            // are kept. The method returns true only when a write actually happened.
            uint mask = 1 << 19;
            uint reg = GetComObjectValue<uint>(ComObjectType.CONFIGWORD224);

            // NoPosWithoutRef not set yet?
            if ((reg & mask) == 0)
            {
                // This write goes straight to the controller, not just to the cached object.
                WriteComObject(ComObjectType.CONFIGWORD224, reg | mask);
                return true;
            }
            else return false;
        }

        private bool ForceAngleEncoderLoadAndSaveMasks()
        {
            bool Changed = false;
            // Only motor parameter incl. angle encoder offset
            if (GetComObjectValue<uint>(ComObjectType.MOTOR_PARAMETER_LOAD_MASK) != 9)
            {
                WriteComObject(ComObjectType.MOTOR_PARAMETER_LOAD_MASK, 9);
                Changed = true;
            }
            if (GetComObjectValue<uint>(ComObjectType.MOTOR_PARAMETER_SAVE_MASK) != 9)
            {
                WriteComObject(ComObjectType.MOTOR_PARAMETER_SAVE_MASK, 9);
                Changed = true;
            }
            return Changed;
        }

        /// <summary>
        /// Set Defaults for Translational Mode
        /// </summary>
        private void ForceTranslationalMode()
        {
            // These are fixed values for the factor group. The position and speed conversion
            // indices share -6, and acceleration uses -3.
            this.WriteComObject(ComObjectType.MOTIONTYPE, 1u);
            this.WriteComObject(ComObjectType.POSVARINDEX, 1u);
            this.WriteComObject(ComObjectType.POSCONVINDEX, (sbyte)-6);
            this.WriteComObject(ComObjectType.SPEEDVARINDEX, 13u);
            this.WriteComObject(ComObjectType.SPEEDCONVINDEX, (sbyte)-6);
            this.WriteComObject(ComObjectType.ACCELVARINDEX, 62u);
            this.WriteComObject(ComObjectType.ACCELCONVINDEX, (sbyte)-3);
        }

        /// <summary>
        /// Set Defaults for Bluetooth connection
        /// </summary>
        private void ForceDefaultBluetoothMode()
        {
            // BLDC Motors don't wake up Bluetooth
            if (CurrentController.Series == "BL")
            {
                WriteComObject(ComObjectType.BLUETOOTHENABLE, 1);
            }
        }

        /// <summary>
        /// Set Defaults for Profibus Factor Group
        /// </summary>
        private void SetDefaultProfiBusFactorGroup()
        {
            // The gear reduction is truncated to an integer by the cast, so fractional reductions
            // lose their fraction.
            this.WriteComObject(ComObjectType.PROFIBUSGEARNUMERATOR, (int)this.CurrentGearbox.GearReduction);
            // This depends on CurrentILMU and CurrentGearbox already being set; otherwise it
            // cannot run.
            this.SetProfibusFeedConstant(CurrentILMU.FeedConstant);
        }

        /// <summary>
        /// Set Defaults for CAN Factor Group
        /// </summary>
        private void SetDefaultCANFactorGroup()
        {
            // The factor group is written as a ratio of gear reduction to 1, with the reduction
            // truncated by the uint cast.
            this.WriteComObject(ComObjectType.CANANTRIEB, (uint)this.CurrentGearbox.GearReduction);
            this.WriteComObject(ComObjectType.CANABTRIEB, 1u);
            this.WriteComObject(ComObjectType.CANPOSDECIMALS, -4);
            this.WriteComObject(ComObjectType.CANSPEEDDECIMALS, -3);
            this.WriteComObject(ComObjectType.CANACCELDECIMALS, -3);
            this.SetCANFeedConstant(CurrentILMU.FeedConstant);
        }

        /// <summary>
        /// Set default values for error management
        /// </summary>
        private void SetDefaultErrorManagementValues()
        {
            //Schnelle Bremsung aus Drehzahlregelung
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E002_MainSpeedControl, ComObjectType.ERRORACTION, (int)ErrorActions.inputInhibit);
            //Schleppfehler aus Lageregelung
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E003_MainPositionControl, ComObjectType.ERRORACTION, (int)ErrorActions.inputInhibit);
            //Fehler beim Kommutieren nur ausgeben
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E004_Commutation, ComObjectType.ERRORACTION, (int)ErrorActions.inputInhibit);
            //Überspannung nach Rampe stoppen
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E008_UzkOver, ComObjectType.ERRORACTION, (int)ErrorActions.immediateStop);
            //Weiche WenschleBremsung bei Uzk Unterspannung
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, 10, ComObjectType.ERRORACTION, (int)ErrorActions.immediateStop);
            //Überspannung nach Rampe stoppen
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E011_UzkLow, ComObjectType.ERRORACTION, (int)ErrorActions.inputInhibit);
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E012_UzkLow, ComObjectType.ERRORACTION, (int)ErrorActions.inputInhibit);
            //Harte Bremsung bei übertemperatur
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E017_MotorOrHeatSinkTemperatureHigh, ComObjectType.ERRORACTION, (int)ErrorActions.immediateStop);
            //Nur melden wenn Motoransteuerung nicht aktiv
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E018_BallastCircuitOverload, ComObjectType.ERRORACTION, (int)ErrorActions.acknowledge);
            //Nur melden wenn Motoransteuerung nicht aktiv
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E031_InputFrequencyHigh, ComObjectType.ERRORACTION, (int)ErrorActions.acknowledge);
            //Harte Bremsung bei Übertemperaturkühlkörper
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E040_HeatSinkTemperatureHigh, ComObjectType.ERRORACTION, (int)ErrorActions.immediateStop);
            
            //EDS/SPS setzt Status auf READMAXERROR bei Timeout -> Abbruch
            this.WriteComObject(ComObjectType.ERRORACTIONINDEX, (int)ErrorNumbers.E043_EK_Watchdog, ComObjectType.ERRORACTION, (int)ErrorActions.immediateStop);
        }

        /// <summary>
        /// Set the default schleppfehler values for given encodertype
        /// </summary>
        private void SetDefaultSchleppfehlerValues()
        {
            // the higher the divider, the higher the tolerance for delays are to trigger the warning
            var div = 150;
            // A larger divider gives a longer filter time before the following-error warning is
            // raised.
            this.WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, div);

            // The magnitude of the current limit is used, so the negative and positive comparison
            // bounds stay symmetric whatever the sign of the stored value.
            var schlepp = Math.Abs(this.GetComObjectValue<double>(ComObjectType.SCHLEPPFEHLERGRENZEH));
            this.WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, -schlepp);
            this.WriteComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, schlepp);

        }

        /// <summary>
        /// Set default values for brakes
        /// </summary>
        private void SetDefaultBrakeValues()
        {
            // One deceleration value is shared by the emergency stop, the hardware limit and the
            // software limit ramps.
            var val = 10000.0;

            // Emergency Stop
            this.WriteComObject(ComObjectType.NOTHALTDECEL, val);
            // Hardware Limit range
            this.WriteComObject(ComObjectType.HWENDSWITCHDECEL, val);
            // Software Limit Range
            this.WriteComObject(ComObjectType.SWENDSWITCHMINDECEL, val);
        }

        /// <summary>
        /// Set default values for tipping from LBT -> LB speedsetting
        /// </summary>
        private void SetDefaultTippSpeed()
        {
            // Waypoint: 256 Tipp Speed +
            WriteComObject(ComObjectType.POSITIONPOINTER, 256, ComObjectType.POSITIONSPEED, 100);
            // Every jog waypoint uses the same acceleration, deceleration and jerk values. Only
            // the speed differs between them.
            WriteComObject(ComObjectType.POSITIONPOINTER, 256, ComObjectType.POSITIONACCEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 256, ComObjectType.POSITIONDECEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 256, ComObjectType.POSITIONRUCKFREI, 5);
            // Waypoint: 257 Tipp Speed -
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONSPEED, 100);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONACCEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONDECEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 257, ComObjectType.POSITIONRUCKFREI, 5);
            // Waypoint: 258 Slow Tipp Speed +
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONSPEED, 100);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONACCEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONDECEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 258, ComObjectType.POSITIONRUCKFREI, 5);
            // Waypoint: 259 Slow Tipp Speed -
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONSPEED, 50);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONACCEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONDECEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 259, ComObjectType.POSITIONRUCKFREI, 5);
            // Waypoint: 260 Slow Tipp Speed +
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONSPEED, 50);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONACCEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONDECEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 260, ComObjectType.POSITIONRUCKFREI, 5);
            // Waypoint: 264 Speed +
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONSPEED, 100);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONACCEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONDECEL, 3000);
            WriteComObject(ComObjectType.POSITIONPOINTER, 264, ComObjectType.POSITIONRUCKFREI, 5);
        }

        /// <summary>
        /// Begin accelarating to Anfahrmoment, followed by DREHMOMENTSOLLWERT, with a force mode parameter to enforce the correct mode
        /// </summary>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_AnfahrenStart(bool ForceMode)
        {
            // Prepare runs first, so the torque fields are reset only after the mode has been
            // handled. The timer is set to 5 before the start write.
            this.DrehmomentPrepare(ForceMode);
            this.Drehmoment = 0;
            this.Anfahrmoment = 0;
            this.AnfahrmomentTimer = 5;
            // Anfahrmoment starten
            return this.WriteComObject(ComObjectType.ANFAHRMOMENT, 0);
        }
        /// <summary>
        /// Stop motor movement by activating DREHMOMENTSOLLWERT
        /// </summary>
        private LogErrorCodes Movement_AnfahrenStop()
        {
	        LogErrorCodes retVal = LogErrorCodes.OK;
            // The stop mode is recorded before the zero torque setpoint is sent.
            MovementMode = MovementMode.NormalStop;
            retVal = this.WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
            return retVal;
        }
        /// <summary>
        /// Begin accelarating to DREHMOMENTSOLLWERT, with a force mode parameter to enforce the correct mode
        /// </summary>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_DrehmomentStart(bool ForceMode)
        {
            DrehmomentPrepare(ForceMode);
            // After the write, a change event is raised so that observers pick up the new
            // setpoint.
            LogErrorCodes retVal = this.WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, SollDrehmoment);
            this.RaiseComObjectChangedEvent(ComObjectType.DREHMOMENTSOLLWERT);
            return retVal;
        }
        /// <summary>
        /// Begin accelarating to DREHZAHLSOLLWERT, with a force mode parameter to enforce the correct mode
        /// Will first accelarate to ComObjectType.DREHMOMENTBEGRENZUNG, and then use ComObjectType.DREHZAHLSOLLWERT
        /// If ComObjectType.DREHMOMENTBEGRENZUNG is 0, ControllerCore will instead instantly accelarate to ComObjectType.DREHZAHLSOLLWERT.
        /// </summary>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_DrehzahlStart(double SollDrehzahl, bool ForceMode)
        {
            // All four ramps take the single DREHZAHLACCEL value, so acceleration and deceleration
            // in both directions are equal for speed mode. This overwrites the MaximumAcceleration
            // ramps set by CalculateLinearMotionUnitData.
            WriteComObject(ComObjectType.DREHZAHLACCELPOS, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>());
            WriteComObject(ComObjectType.DREHZAHLACCELNEG, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>());
            WriteComObject(ComObjectType.DREHZAHLDECELPOS, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>());
            WriteComObject(ComObjectType.DREHZAHLDECELNEG, ComObjects[ComObjectType.DREHZAHLACCEL].GetValue<double>());

            // Mode correct?
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>() != (uint)BetriebsArt.ControlledByRPM) {
                // If wrong mode, set or fail
                if (ForceMode) WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.ControlledByRPM);
                else return LogErrorCodes.MovementFailed_WrongMode;
                // Give some time to change modes
                WaitForOperatingModeToggle(500, BetriebsArt.ControlledByRPM);
            }
            // If first command, drive to ReducedVelocity

            ComObject selInput = Get(ComObjectType.SPEEDSELECTORA);
            // The selector is changed locally without raising a change event and then pushed
            // directly to the controller.
            selInput.SetValue(1, false);
            SendComObjectToController_Internal(selInput);

            // When the torque limit is non-zero, it is written as the torque setpoint before the
            // speed setpoint. When it is zero, the matrix is set to 1 and the torque setpoint to
            // 0.
            if (ComObjects[ComObjectType.DREHMOMENTBEGRENZUNG].GetValue<double>() != 0)
            {
                // The expected matrix value is (2 << 8) | (1 << 5) | (0 << 2) | 1 = 512 + 32 + 0 +
                // 1 = 545. It is rewritten only when it differs, so a repeated start does not send
                // a redundant write.
                if (Get(ComObjectType.SPEEDSELECTIONMATRIX).GetValue<int>() != ((2 << 8) | (1 << 5) | (0 << 2) | 1))
                    WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, (2 << 8) | (1 << 5) | (0 << 2) | 1);
                selInput = Get(ComObjectType.SPEEDSELECTORB);
                selInput.SetValue(0, false);
                SendComObjectToController_Internal(selInput);

                WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, ComObjects[ComObjectType.DREHMOMENTBEGRENZUNG].GetValue<double>());
            }
            else
            {
                WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 1);
                WriteComObject(ComObjectType.DREHMOMENTSOLLWERT, 0);
            }
            // Ist die Endstufe nicht aktiv (z.B. nach einem STOP), muss sie hier wieder aktiviert werden
            if ((ComObjects[ComObjectType.STATUSWORD].GetValue<uint>() & (uint)StatusWord.EndstufeAktiv) == 0) WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
            // Starte Drehzahlregelung
            return WriteComObject(ComObjectType.DREHZAHLSOLLWERT, SollDrehzahl);
        }

        /// <summary>
        /// Begin movement from current position to a waypoint, with a force mode parameter to enforce the correct mode
        /// </summary>
        /// <param name="Waypoint">Der Lagesollwert</param>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_PositionierenStart(int Waypoint, bool ForceMode)
        {
            // Richtige Betriebsart?
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>() != (uint)BetriebsArt.Positioning)
            {
                // Falsche Betriebsart (Antrieb lässt sich nicht in das alte Bit umschreiben)
                if (ForceMode) WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.Positioning);
                else return LogErrorCodes.MovementFailed_WrongMode;
                // Zeitl Puffer einrichten, bis Betriebsart auch wirklich auf 16 ist
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }
            // This check uses the cached status word, not a fresh read. After enabling, the method
            // waits a fixed 500 ms instead of polling the controller.
            if ((Get(ComObjectType.STATUSWORD).GetValue<uint>() & (uint)StatusWord.EndstufeAktiv) == 0)
            {
                // Endstufe ist offline
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
                Thread.Sleep(500);
            }
            // Führe Verfahren zum Waypoint aus
            return WriteComObject(ComObjectType.REGLERFREIGABE, (uint)(Waypoint << 16 | 0b100001));
        }

        /// <summary>
        /// Start Jog Forward mode
        /// </summary>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_JogForward(bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>() != (uint)BetriebsArt.Positioning)
            {
                // Falsche Betriebsart (Antrieb lässt sich nicht in das alte Bit umschreiben)
                if (ForceMode) WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.Positioning);
                else return LogErrorCodes.MovementFailed_WrongMode;
                // Zeitl Puffer einrichten, bis Betriebsart auch wirklich auf 16 ist
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }
            // The active flag and timestamp are set before the command is sent. They stay set even
            // if the write fails.
            this.MovementActive = true;
            LastMovementSwitch = DateTime.UtcNow;
            // Führe Jog Forward aus
            return WriteComObject(ComObjectType.REGLERFREIGABE, 39u);
        }

        /// <summary>
        /// Start Jog Backward mode
        /// </summary>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_JogBackward(bool ForceMode)
        {
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>() != (uint)BetriebsArt.Positioning)
            {
                // Falsche Betriebsart (Antrieb lässt sich nicht in das alte Bit umschreiben)
                if (ForceMode) WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.Positioning);
                else return LogErrorCodes.MovementFailed_WrongMode;
                // Zeitl Puffer einrichten, bis Betriebsart auch wirklich auf 16 ist
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }
            this.MovementActive = true;
            LastMovementSwitch = DateTime.UtcNow;
            // Führe Jog Backward aus
            return WriteComObject(ComObjectType.REGLERFREIGABE, 40u);

        }

        /// <summary>
        /// Begin homing cycle, along with a parameter to change modes if needed
        /// </summary>
        /// <param name="ForceMode">Whether to enforce the correct mode (when not in it already) or just fail</param>
        private LogErrorCodes Movement_ReferenzfahrtStart(bool ForceMode)
        {

	        StatusWord statusWord;
            // Richtige Betriebsart?
            if (Get(ComObjectType.BETRIEBSART).GetValue<uint>() != (uint)BetriebsArt.Positioning)
            {
                // Falsche Betriebsart (Antrieb lässt sich nicht in das alte Bit umschreiben)
                if (ForceMode) WriteComObject(ComObjectType.BETRIEBSART, (uint)BetriebsArt.Positioning);
                else return LogErrorCodes.MovementFailed_WrongMode;
                // Zeitl Puffer einrichten, bis Betriebsart auch wirklich auf 16 ist
                WaitForOperatingModeToggle(500, BetriebsArt.Positioning);
            }

            // The status word is read fresh from the controller, not taken from the cached object,
            // so the power-stage and homing flags reflect the present state. The same snapshot is
            // used for both checks below, even after the power stage has been switched on.
            statusWord = (StatusWord)ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>();
            if (!statusWord.HasFlag(StatusWord.EndstufeAktiv))
            {
                // Endstufe ist offline
                WriteComObject(ComObjectType.REGLERFREIGABE, 1u);
                // Unlike positioning, this path waits for the power stage to report on, up to 500,
                // instead of sleeping a fixed time.
                WaitForPowerStageToggleOn(500);
            }
            // Führe Referenzfahrt aus
            if (!statusWord.HasFlag(StatusWord.ReferenceFahrtAktiv))
                return WriteComObject(ComObjectType.REGLERFREIGABE, 0b100010u);
            return LogErrorCodes.CommandFailed;
        }

        private LogErrorCodes Movement_ReversierenStart()
        {

            // Referenzposition?
            if ((ReadComObjectFromController_Internal(ComObjectType.STATUSWORD).GetValue<uint>() & (uint)StatusWord.ReferenceIsValid) == 0)
            {
                MovementStatus = MovementStatus.NOREFERENCE;
                return LogErrorCodes.NoReferencePosition;
            }
            // Command bits 0b100011 (35) are written with no waypoint in the upper bits.
            return WriteComObject(ComObjectType.REGLERFREIGABE, 0b100011u);
        }
        #endregion


        /// <summary>
        /// Begin Motor Calibration function
        /// </summary>
        private LogErrorCodes Movement_CalibrateMotorStart()
        {
            double SWEndRange;

            // Temporary increase encoder range to automatically stop calibration at endswitch if something is wrong
            SWEndRange = Math.Max(100000, Math.Abs(GetComObjectValue<double>(ComObjectType.POSACTUAL)) * 2);
            // These writes overwrite the software limits that CalculateLinearMotionUnitData set
            // from the unit data. They stay widened until that data is applied again.
            WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, -SWEndRange);
            WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, SWEndRange);

            if (CurrentController.Series == "BL")
            {
				LogErrorCodes ret = LogErrorCodes.OK;
                // Both steps always run. ExecuteAndMergeError combines their error codes into ret
                // instead of returning after the first failure.
                ExecuteAndMergeError(ref ret, SendMovementCommandToController(MovementMode.CalibrateMotorVoltage, 0d, 0d, 0d, PositioningMode.NoChange, true));
                ExecuteAndMergeError(ref ret, SendMovementCommandToController(MovementMode.CalibrateAngleEncoder, 0d, 0d, 0d, PositioningMode.NoChange, true));
                return ret;
            }
            else
            {
                // Controllers outside the "BL" series start calibration through a single
                // IDENTCONTROL write instead of the two movement commands.
                return WriteComObject(ComObjectType.IDENTCONTROL, 0x10);
            }
        }

        private async Task<LogErrorCodes> Movement_DoMessfahrtAsync(bool ForceMode)
        {
            // The synchronous run is wrapped, and ConfigureAwait(false) keeps the continuation off
            // the caller's context.
            return await TaskConverter.ToTaskAsync(() => this.Movement_DoMessfahrt(ForceMode)).ConfigureAwait(false);
        }
    }
}
