using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using item.Logger;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <summary>
        /// After setting com object value.
        /// </summary>
        /// <param name="Object">Object.</param>
        private void AfterSettingComObjectValue(ComObject Object)
        {
            // Runs after a value is set locally and updates the objects that depend on it. Only
            // controller registers have follow-ups.
            switch (Object.RegisterType)
            {
                case RegisterType.Controller:
                    switch (Object.ID)
                    {
                        case ComObjectType.MOTIONTYPE:
                            CalculateTotalFeedConstant();
                            UpdateMotionObjects();
                            break;

                        case ComObjectType.FUNCTIONAOUT0:
                        case ComObjectType.FUNCTIONAOUT1:
                            ComObject ScalingObject = Get(
                                (Object.ID == ComObjectType.FUNCTIONAOUT0) ?
                                ComObjectType.SCALEAOUT0 : ComObjectType.SCALEAOUT1);
                            // The selected analog output function sets the unit type of its
                            // matching scaling object, 0 or 1.
                            ScalingObject.SetAnalogUnitType(Object.GetValue<uint>());
                            break;

                        case ComObjectType.POSITIONACCEL:
                            // Deceleration is kept equal to acceleration and sent right away, so
                            // the two never differ on the drive.
                            ComObjects[ComObjectType.POSITIONDECEL].SetValue(
                                Object.GetValue<double>(), false);
                            SendComObjectToController_Internal(ComObjects[ComObjectType.POSITIONDECEL]);
                            RaiseComObjectChangedEvent(ComObjectType.POSITIONDECEL);
                            break;

                        case ComObjectType.MOTORMAXCURRENT:
                        case ComObjectType.DREHZAHLGRENZEPOSITIV:
                        case ComObjectType.DREHZAHLGRENZENEGATIV:
                        case ComObjectType.DURCHDREHSCHUTZ:
                            UpdateCurrentMotorObject();
                            break;

                        case ComObjectType.TORQUECONSTANT:
                            UpdateTorqueObjects();
                            break;

						/// <summary>
						/// Bilinear coupling
						/// Programming speed of the B-stroke in the negative direction to the same amount as the programming speed in the A-stroke in the positive direction. 
						/// This ensures that the movements of the A and B strokes have the same speed.
						/// </summary>
                        case ComObjectType.POSCONTROLPOSSPEED:
                            ComObjects[ComObjectType.POSCONTROLNEGSPEED].SetValue(
                                Math.Abs(Object.GetValue<double>()) * -1, false);
                            SendComObjectToController_Internal(ComObjects[ComObjectType.POSCONTROLNEGSPEED]);
                            RaiseComObjectChangedEvent(ComObjectType.POSCONTROLNEGSPEED);
                            break;


                    }
                    break;
                case RegisterType.CAN:
                    break;
                case RegisterType.Profibus:
                    break;
                case RegisterType.None:
                    break;
            }
        }

        private void BeforeWritingComObjectValueToController(ComObject Object)
        {

        }

        private void AfterWritingComObjectValueToController(ComObject Object)
        {
            if (Object.RegisterType == RegisterType.Controller)
            {
                switch (Object.ID)
                {
                    case ComObjectType.FUNCTIONAOUT0:
                    case ComObjectType.FUNCTIONAOUT1:
                        ComObject ScalingObject = Get(
                            (Object.ID == ComObjectType.FUNCTIONAOUT0) ?
                            ComObjectType.SCALEAOUT0 : ComObjectType.SCALEAOUT1);
                        // Force new Read from Controller
                        ScalingObject.ClearFlag(ComStatusFlags.VALID);
                        RaiseComObjectChangedEvent(ScalingObject.ID);
                        break;

                    case ComObjectType.SPEEDSELECTORA:
                    case ComObjectType.SPEEDSELECTORB:
                        // Any A/B speed selector write forces the selection matrix to 0x221 (545),
                        // and only writes it if it differs. The torque selectors do the same with
                        // 0x12 (18).
                        if (Get(ComObjectType.SPEEDSELECTIONMATRIX).GetValue<int>() != 0x221)
                            WriteComObject(ComObjectType.SPEEDSELECTIONMATRIX, 545);
                        break;

                    case ComObjectType.TORQUESELECTORB:
                    case ComObjectType.TORQUESELECTORA:
                        if (Get(ComObjectType.TORQUESELECTIONMATRIX).GetValue<int>() != 0x12)
                            WriteComObject(ComObjectType.TORQUESELECTIONMATRIX, 18);
                        break;

                    default:
                        break;
                }

                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.CAN)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.Profibus)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }

        }

        private void AfterReadingComObjectFromController(ComObject Object)
        {
            if (Object.RegisterType == RegisterType.Controller)
            {
                switch (Object.ID)
                {
                    case ComObjectType.REFERENZFLAGS:
                        // The reference flags are derived from the reference method, so that
                        // method is read first if it is not yet valid.
                        ComObject ReferenzMethode = ComObjects[ComObjectType.REFERENZMETHODE];
                        if (!ReferenzMethode.HasFlag(ComStatusFlags.VALID))
                            ReadComObjectFromController_Internal(ReferenzMethode.ID);
                        ComObjects[ComObjectType.REFERENZFLAGS].SetValue(
                            GetReferenzFlags(ReferenzMethode.GetValue<int>()), false);
                        break;

                    case ComObjectType.MOTORMAXCURRENT:
                    case ComObjectType.DREHZAHLGRENZEPOSITIV:
                    case ComObjectType.DREHZAHLGRENZENEGATIV:
                    case ComObjectType.DURCHDREHSCHUTZ:
                        UpdateCurrentMotorObject();
                        break;

                    case ComObjectType.TORQUECONSTANT:
                        TorqueConstant = Object.GetValue<double>();
                        break;
                }

                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.CAN)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
            else if (Object.RegisterType == RegisterType.Profibus)
            {
                RaiseComObjectChangedEvent(Object.ID);
            }
        }

        /// <summary>
        /// Writes one object to the controller. A POSH object is sent with the object whose ID is
        /// one higher, its low half, high half first; the second write happens only if the first
        /// returned OK. Objects with Index 0 are never written and the method returns
        /// NoWrite_UnknownError for them.
        /// </summary>
        private LogErrorCodes SendComObjectToController_Internal(ComObject Object)
        {
            if (Object == null)
                return LogErrorCodes.NoWrite_ObjectNotFound;
            LogErrorCodes le = LogErrorCodes.NoWrite_UnknownError;
            if (Object.Index > 0)
            {
                if (Object.OutUnitType == ComUnitType.POSH)
                {
                    // The low half of a split position is expected at the next enum value; if that
                    // entry is missing the write is refused as object not found.
                    ComObjectType NextID = (ComObjectType)((int)Object.ID + 1);
                    if (ComObjects.ContainsKey(NextID))
                    {
                        // If both halves of the negative dead range are zero, both are replaced by
                        // -1 before sending, so a zero negative dead range never reaches the
                        // controller through this path.
                        if (Object.ID == ComObjectType.POSCONTROLDEADRANGENEGH)
                        {
                            if (Object.GetValue<double>() == 0 && ComObjects[NextID].GetValue<double>() == 0)
                            {
                                Object.SetValueFromController(-1, false);
                                ComObjects[NextID].SetValueFromController(-1, false);
                            }
                        }
                        le = WriteSingleRegisterInController_Internal(Object);
                        if (le == LogErrorCodes.OK)
                            le = WriteSingleRegisterInController_Internal(ComObjects[NextID]);
                    }
                    else
                        return LogErrorCodes.NoWrite_ObjectNotFound;
                }
                else
                    le = WriteSingleRegisterInController_Internal(Object);
            }
            return le;
        }




        /// <summary>
        /// Reads one object by type and returns it, or null if it is not in the table. Only IDs
        /// between 1 and 0xFFFFFF go through the register read; PROFINETDEVICENAME is assembled
        /// from its pointer and data objects instead. Any other ID outside that range leaves the
        /// error code at NoRead_UnknownError, so only a change event is raised.
        /// </summary>
        private ComObject ReadComObjectFromController_Internal(ComObjectType ObjectType)
        {
            if (!ComObjects.ContainsKey(ObjectType))
                return null;

            ComObject Object = ComObjects[ObjectType];
            LogErrorCodes le = LogErrorCodes.NoRead_UnknownError;

            if ((int)Object.ID > 0 && (int)Object.ID < 0xFF0000)
            {
                if (IsConnected)
                {
                    le = ReadSingleRegisterFromController_Internal(Object);
                    if (le == LogErrorCodes.OK)
                    {
                        // A POSH read pulls in the next ID (its low half) and a POSL read pulls in
                        // the previous ID (its high half), so both halves of a position always
                        // come from the same read request.
                        if (Object.OutUnitType == ComUnitType.POSH)
                        {
                            ComObjectType NextID = (ComObjectType)((int)ObjectType + 1);
                            if (ComObjects.ContainsKey(NextID))
                                le = ReadSingleRegisterFromController_Internal(ComObjects[NextID]);
                        }
                        else if (Object.OutUnitType == ComUnitType.POSL)
                        {
                            ComObjectType PreviousID = (ComObjectType)((int)ObjectType - 1);
                            if (ComObjects.ContainsKey(PreviousID))
                                le = ReadSingleRegisterFromController_Internal(ComObjects[PreviousID]);
                        }
                    }
                }
            }
            else if (Object.ID == ComObjectType.PROFINETDEVICENAME)
            {
                if (IsConnected)
                {
                    Object.SetValue(ReadProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA), false);
                    Object.SetFlag(ComStatusFlags.VALID);
                }
            }

            // The after-read hook runs only on success. On failure a change event is still raised
            // so listeners can see the object's flags, such as NOTREADABLE.
            if (le == LogErrorCodes.OK)
                AfterReadingComObjectFromController(Object);
            else
                RaiseComObjectChangedEvent(Object.ID);

            return Object;
        }




        private int GetConnectionErrorValue()
        {
            return Connection.GetErrorValue();
        }

        /// <summary>
        /// Returns true for registers that the current controller series does not have. "BL" lacks
        /// the customer ID, the Sercos settings and the IDENT group, and every other series lacks
        /// the Bluetooth registers. With no controller, or an empty series, nothing is filtered
        /// out.
        /// </summary>
        private bool CheckComObjectDoesNotExistOnController(ComObjectType id)
        {
            if (CurrentController != null &&
                !String.IsNullOrWhiteSpace(CurrentController.Series))
            {
                if (CurrentController.Series == "BL")
                {
                    switch (id)
                    {
                        case ComObjectType.CUSTOMERID:
                        case ComObjectType.SERCOSCOMM:
                        case ComObjectType.SERCOSBAUDRATE:
                        case ComObjectType.SERCOSADDRESSBASE:
                        case ComObjectType.SERCOSLIGHTPOWER:
                        case ComObjectType.SERCOSADDRESS:
                        case ComObjectType.SERCOSOPTIONS:

                        case ComObjectType.IDENTSTATUS:
                        case ComObjectType.IDENTMOKSTATUS:
                        case ComObjectType.IDENTTRAVELDISTH:
                        case ComObjectType.IDENTTRAVELDISTL:
                        case ComObjectType.IDENTTRAVELSPEED:
                        case ComObjectType.IDENTBLOCKDETECTTIME:
                        case ComObjectType.IDENTMOVINGTIMEOUT:
                        case ComObjectType.IDENTDIRACNREF:
                        case ComObjectType.IDENTDIRACDURATION:
                        case ComObjectType.IDENTZDETECTMIN:
                        case ComObjectType.IDENTZDETECTMAX:
                            return true;

                    }
                }
                else
                {
                    switch (id)
                    {
                        case ComObjectType.BLUETOOTHENABLE:
                        case ComObjectType.BLUETOOTHPARAM:
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes one register. Registers the series does not have count as OK, so bulk writes are
        /// not failed by them. Permission depends on ServiceMode: the read-only watcher mode needs
        /// OBSERVERALLOWED, and movement-only mode needs CONTROLLERALLOWED.
        /// </summary>
        private LogErrorCodes WriteSingleRegisterInController_Internal(ComObject Object)
        {
            if (CheckComObjectDoesNotExistOnController(Object.ID))
                return LogErrorCodes.OK;

            if (ServiceMode == ControllerCoreMode.JustWatching_ReadOnly && !Object.HasFlag(ComStatusFlags.OBSERVERALLOWED))
                return LogErrorCodes.NoWrite_NoPermission;
            if (ServiceMode == ControllerCoreMode.OnlyMovement_ReadWrite && !Object.HasFlag(ComStatusFlags.CONTROLLERALLOWED))
                return LogErrorCodes.NoWrite_NoPermission;

            if (IsConnected && Object.Index != 0 && !Object.HasFlag(ComStatusFlags.READONLY))
            {
                // Transfer width defaults to 4 bytes. DATASIZEWORD is tested after DATASIZEBYTE,
                // so if both flags are set the width is 2.
                byte Size = 4;
                if (Object.HasFlag(ComStatusFlags.DATASIZEBYTE))
                    Size = 1;
                if (Object.HasFlag(ComStatusFlags.DATASIZEWORD))
                    Size = 2;
                int Value = Object.GetValueForController();
                int ReturnCode = Connection.WriteComObjectToController(Object.RegisterType, Object.Index, Object.SubIndex, Value, Size);
                if (ReturnCode == (int)ParametrierResult.PARAMETRIER_OK)
                {
                    Object.ClearFlag(ComStatusFlags.PARAMCHANGED);
#if DEBUG
                    if (Object.ID == ComObjectType.CONFIGWORD224)
                    {
                        if ((Object.GetValue<uint>() & 0x40000) != 0 ||
                            (Object.GetValue<uint>() & 0x10) != 0)
                        {
                            Debugger.Break();
                        }
                    }
#endif

                    return LogErrorCodes.OK;
                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
                {
                    // A lost connection during a controller-register write switches straight to
                    // TRYCONNECTION, with no error counter. Reads, by contrast, wait for
                    // MaxReadErrors.
                    if (IsConnected && Object.RegisterType == RegisterType.Controller)
                    {
                        this.ComStatus = ComStatus.TRYCONNECTION;
                        LogEvent(String.Format("ComObject: {0} = {1} - Unable to write - Connection failed", Object.ID, Value), (int)LogErrorCodes.NoWrite_ConnectionFailed);
                    }

                    return LogErrorCodes.NoWrite_ConnectionFailed;
                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_ERROR)
                {
                    ComError ErrVal = (ComError)GetConnectionErrorValue();
                    // The controller reporting that the object does not exist is treated as
                    // success, the same as the series filter above.
                    if (ErrVal == ComError.ComObjectDoesNotExist)
                    {
                        return LogErrorCodes.OK;
                    }
                    LogEvent(String.Format("ComObject: {0} = {1} - Unable to write - Error: {2}", Object.ID, Value, ErrVal.ToString()), (int)LogErrorCodes.NoWrite_ErrorReturned, true, LogType.Warn);
                    return LogErrorCodes.NoWrite_ErrorReturned;

                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_UNKNOWN_ERROR)
                {
                    ComError ErrVal = (ComError)GetConnectionErrorValue();
                    LogEvent(String.Format("ComObject: {0} = {1} - Unable to write - Unknown error: {2}", Object.ID, Value, ErrVal.ToString()), (int)LogErrorCodes.NoWrite_UnknownError);
                    return LogErrorCodes.NoWrite_UnknownError;
                }
                else
                {
                    LogEvent(String.Format("ComObject: {0} = {1} - Unable to write - Unknown error.", Object.ID, Value), (int)LogErrorCodes.NoWrite_UnknownError);
                    return LogErrorCodes.NoWrite_UnknownError;
                }
            }

            // This is reached when the link is down, the Index is 0 or the object is READONLY.
            // None of these are logged.
            return LogErrorCodes.NoWrite_ObjectNotWritable;
        }

        /// <summary>
        /// Reads one register into the object. Min/max limits of controller registers are fetched
        /// once, before the first value read, and then kept while MINMAXVALID is set. The null
        /// check comes after the series check, so that check dereferences Object first.
        /// </summary>
        private LogErrorCodes ReadSingleRegisterFromController_Internal(ComObject Object)
        {
            if (CheckComObjectDoesNotExistOnController(Object.ID))
                return LogErrorCodes.OK;

            if (!IsConnected)
                return LogErrorCodes.NoRead_ConnectionFailed;

            if (Object == null)
                return LogErrorCodes.NoRead_ObjectNotFound;

            if (Object.Index != 0 && !Object.HasFlag(ComStatusFlags.WRITEONLY))
            {
                if (Object.RegisterType == RegisterType.Controller && !Object.HasFlag(ComStatusFlags.MINMAXVALID))
                    ReadMinMaxFromController_Internal(Object);

                int Value = 0;
                int ReturnCode = Connection.ReadComObjectFromController(Object.RegisterType, 'R', Object.Index, Object.SubIndex, ref Value);

                // The raw value arrives as an int and is narrowed to the declared input type so
                // that sign is handled correctly. For example, 0xFF read as SByte becomes -1,
                // while as Byte it stays 255.
                if (Object.InVariableType == typeof(SByte))
                {
                    Value = ((SByte)Value);
                }
                else if (Object.InVariableType == typeof(Byte))
                {
                    Value = ((Byte)Value);
                }
                else if (Object.InVariableType == typeof(UInt32))
                {
                    Value = (int)((UInt32)Value);
                }
                else if (Object.InVariableType == typeof(Int16))
                {
                    Value = ((Int16)Value);
                }
                else if (Object.InVariableType == typeof(UInt16))
                {
                    Value = ((UInt16)Value);
                }

                if (ReturnCode == (int)ParametrierResult.PARAMETRIER_OK)
                {
                    Object.SetValueFromController(Value, false);
                    Object.ClearFlag(ComStatusFlags.PARAMCHANGED);
                    Object.ClearFlag(ComStatusFlags.NOTREADABLE);
                    // A change event is raised for subscribed objects, for STATUSWORD on every
                    // read, for objects flagged CHANGED, and on the first valid read. Otherwise a
                    // repeated read stays silent. VALID must be set before the event is raised.
                    if (SubscribedComObjectQueue.Contains(Object.ID) ||
                        Object.ID == ComObjectType.STATUSWORD ||
                        Object.HasFlag(ComStatusFlags.CHANGED) ||
                        !Object.HasFlag(ComStatusFlags.VALID))
                    {
                        Object.ClearFlag(ComStatusFlags.CHANGED);
                        Object.SetFlag(ComStatusFlags.VALID);
                        RaiseComObjectChangedEvent(Object.ID);
                    }

                    Object.SetFlag(ComStatusFlags.VALID);

                    // Any successful read resets the consecutive-failure counter, so only
                    // MaxReadErrors failures in a row move the status to TRYCONNECTION.
                    ReadErrors = 0;
                    return LogErrorCodes.OK;                    

                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
                {
                    Object.SetFlag(ComStatusFlags.NOTREADABLE);
                    if (IsConnected && Object.RegisterType == RegisterType.Controller)
                    {
                        ReadErrors++;
                        if (ReadErrors >= ControllerCore.MaxReadErrors)
                        {
                            this.ComStatus = ComStatus.TRYCONNECTION;
                        }
                        LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Connection failed", Object.ID, Object.GetValueForController()), (int)LogErrorCodes.NoRead_ConnectionFailed);
                    }

                    return LogErrorCodes.NoRead_ConnectionFailed;
                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_ERROR)
                {
                    ComError val = (ComError)GetConnectionErrorValue();
                    if (val == ComError.ComObjectDoesNotExist)
                    {
                        return LogErrorCodes.OK;
                    }
                    LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.GetValueForController(), val.ToString()), (int)LogErrorCodes.NoRead_ErrorReturned, true, LogType.Warn);
                    return LogErrorCodes.NoRead_ErrorReturned;

                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_UNKNOWN_ERROR)
                {
                    ComError val = (ComError)GetConnectionErrorValue();
                    LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Unknown error: {2}", Object.ID, Object.GetValueForController(), val.ToString()), (int)LogErrorCodes.NoRead_UnknownError);
                    return LogErrorCodes.NoRead_UnknownError;
                }
                else
                {
                    LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Unknown error.", Object.ID, Object.GetValueForController()), (int)LogErrorCodes.NoRead_UnknownError);
                    return LogErrorCodes.NoRead_UnknownError;
                }

            }

            return LogErrorCodes.NoRead_ObjectNotReadable;
        }

        /// <summary>
        /// Reads the minimum ('N') and maximum ('X') limits. Both are first marked not readable,
        /// and each mark is cleared only by its own successful read. Limits are applied only if the
        /// minimum was read; if the maximum failed, it stays Int32.MaxValue. Missing-min and
        /// missing-max replies are expected and are not logged. MINMAXVALID is set even on failure,
        /// so no retry is made, and the method always returns true.
        /// </summary>
        private bool ReadMinMaxFromController_Internal(ComObject Object)
        {
            bool Success = false;

            Object.SetFlag(ComStatusFlags.MINNOTREADABLE);
            Object.SetFlag(ComStatusFlags.MAXNOTREADABLE);

            int MinValue = Int32.MinValue;
            int MaxValue = Int32.MaxValue;

            int ReturnCode = Connection.ReadComObjectFromController(Object.RegisterType, 'N', Object.Index, Object.SubIndex, ref MinValue);

            if (ReturnCode == (int)ParametrierResult.PARAMETRIER_OK)
            {
                Object.ClearFlag(ComStatusFlags.MINNOTREADABLE);
                Success = true;
            }
            else
            {
                if (ReturnCode == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
                {
                    if (IsConnected)
                    {
                        LogEvent(String.Format("ReadMinFromController: {0} - Unable to read - Connection failed", Object.ID), (int)LogErrorCodes.NoRead_ConnectionFailed, false);
                    }
                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_ERROR)
                {
                    ComError val = (ComError)GetConnectionErrorValue();
                    if (val != ComError.ComObjectHasNoMinValue)
                        LogEvent(String.Format("Min: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.ToString(), val.ToString()), (int)LogErrorCodes.NoRead_ErrorReturned, false);
                }
            }

            ReturnCode = Connection.ReadComObjectFromController(Object.RegisterType, 'X', Object.Index, Object.SubIndex, ref MaxValue);

            if (ReturnCode == (int)ParametrierResult.PARAMETRIER_OK)
            {
                Object.ClearFlag(ComStatusFlags.MAXNOTREADABLE);
            }
            else
            {
                if (ReturnCode == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
                {
                    if (IsConnected)
                    {
                        LogEvent(String.Format("ReadMaxFromController: {0} - Unable to read - Connection failed", Object.ID), (int)LogErrorCodes.NoRead_ConnectionFailed, false);
                    }
                }
                else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_ERROR)
                {
                    ComError val = (ComError)GetConnectionErrorValue();
                    if (val != ComError.ComObjectHasNoMaxValue)
                        LogEvent(String.Format("Max: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.ToString(), val.ToString()), (int)LogErrorCodes.NoRead_ErrorReturned, false);
                }
            }
            if (Success)
            {
                // POSITIONCONTROLWORD always gets a maximum of -1, whatever the controller
                // reports.
                if (Object.ID == ComObjectType.POSITIONCONTROLWORD)
                {
                    MaxValue = -1;
                }
                Object.SetMinMax(MinValue, MaxValue);
            }
            Object.SetFlag(ComStatusFlags.MINMAXVALID);
            return true;
        }

        /// <summary>
        /// Compares every readable, categorised object with the controller and sets PARAMCHANGED
        /// where the values differ. The stored value is not updated here. A lost connection aborts
        /// the scan and returns false. Other errors are logged and the scan continues.
        /// </summary>
        private bool ReadAllComObjectsFromController_Internal()
        {
            foreach (ComObject Object in ComObjects.Values)
            {
                // Clear the flag in all cases
                Object.ClearFlag(ComStatusFlags.PARAMCHANGED);
                if (Object.Index != 0 &&
                    Object.Category != 0 &&
                    !Object.HasFlag(ComStatusFlags.NOREAD) &&
                    !Object.HasFlag(ComStatusFlags.WRITEONLY))
                {
                    int ContollerValue = 0;
                    int ReturnCode = Connection.ReadComObjectFromController(Object.RegisterType, 'R', Object.Index, Object.SubIndex, ref ContollerValue);

                    if (ReturnCode == (int)ParametrierResult.PARAMETRIER_OK)
                    {
                        if (ContollerValue != Object.GetValue<int>())
                            Object.SetFlag(ComStatusFlags.PARAMCHANGED);
                        LogEvent(String.Format("Read: {0} = {1:0.#}", Object.ID.ToString(), Object.ToString()), (int)LogErrorCodes.NoReadAll_Datachanged, false, LogType.Debug);
                    }
                    else
                    {
                        if (ReturnCode == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
                        {
                            if (IsConnected)
                            {
                                this.ComStatus = ComStatus.TRYCONNECTION;
                                LogEvent(String.Format("ComObject: {0} - Unable to read - Connection failed", Object.ID), (int)LogErrorCodes.NoRead_ConnectionFailed);
                            }

                            return false;
                        }
                        else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_ERROR)
                        {
                            ComError val = (ComError)GetConnectionErrorValue();
                            LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Connection error: {2}", Object.ID, Object.GetValue<int>(), val.ToString()), (int)LogErrorCodes.NoRead_ErrorReturned);
                        }
                        else if (ReturnCode == (int)ParametrierResult.PARAMETRIER_UNKNOWN_ERROR)
                        {
                            ComError val = (ComError)GetConnectionErrorValue();
                            LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Unknown error: {2}", Object.ID, Object.GetValue<int>(), val.ToString()), (int)LogErrorCodes.NoRead_UnknownError);
                        }
                        else
                        {
                            LogEvent(String.Format("ComObject: {0} = {1} - Unable to read - Unknown error.", Object.ID, Object.GetValue<int>()), (int)LogErrorCodes.NoRead_UnknownError);
                        }
                    }
                }
            }
            return true;

        }






        internal ComObject Get(ComObjectType ObjectType)
        {
            if (ComObjects.ContainsKey(ObjectType))
                return ComObjects[ObjectType];
            return null;
        }

        internal void Set(ComObjectType ObjectType, object Value)
        {
            if (ComObjects.ContainsKey(ObjectType))
                ComObjects[ObjectType].SetValue(Value, false);
        }

        internal void Set64(ComObjectType ObjectType, double Value)
        {
            if (ComObjects.ContainsKey(ObjectType))
                ComObjects[ObjectType].SetValue64(Value, false);
        }

        internal bool SetFlag(ComObject Object, ComStatusFlags Flag)
        {
            if (Object != null)
            {
                Object.SetFlag(Flag);
                return true;
            }
            return false;
        }

        internal bool ClearFlag(ComObject Object, ComStatusFlags Flag)
        {
            if (Object != null)
            {
                Object.ClearFlag(Flag);
                return true;
            }
            return false;
        }

        internal bool SetFlag(ComObjectType ObjectType, ComStatusFlags Flag)
        {
            if (ComObjects.ContainsKey(ObjectType))
                return SetFlag(ComObjects[ObjectType], Flag);
            return false;
        }

        internal bool ClearFlag(ComObjectType ObjectType, ComStatusFlags Flag)
        {
            if (ComObjects.ContainsKey(ObjectType))
                return ClearFlag(ComObjects[ObjectType], Flag);
            return false;
        }

        internal bool SetMinMax(ComObject Object, double min, double max)
        {
            if (Object != null)
            {
                Object.SetMinMax(min, max);
                return true;
            }
            return false;
        }

        internal bool SetMinMax(ComObjectType ObjectType, double min, double max)
        {
            if (ComObjects.ContainsKey(ObjectType))
                return SetMinMax(ComObjects[ObjectType], min, max);
            return false;
        }

        internal bool SetMinMax(ComObject Object, int min, int max)
        {
            if (Object != null)
            {
                Object.SetMinMax(min, max);
                return true;
            }
            return false;
        }

        internal bool SetMinMax(ComObjectType ObjectType, int min, int max)
        {
            if (ComObjects.ContainsKey(ObjectType))
                return SetMinMax(ComObjects[ObjectType], min, max);
            return false;
        }


        /// <summary>
        /// Fires for all ComObjects to force the UI to update all Elements
        /// </summary>
        private void RaiseEventForAllComObjects()
        {
            foreach (ComObject obj in ComObjects.Values)
            {
                // IDs 0x590 to 0x5A5 are skipped by the bulk refresh.
                if (obj.ID >= ComObjectType.POSITIONCONTROLWORD &&
                    obj.ID <= ComObjectType.POSITIONTOLERANZZEIT)
                    continue;
                RaiseComObjectChangedEvent(obj);
            }
        }


        /// <summary>
        /// Raises the com object changed event.
        /// </summary>
        /// <param name="ObjectOriginal">Object original.</param>
        private void RaiseComObjectChangedEvent(ComObject ObjectOriginal)
        {
            // While updating is paused, events are only queued, once per ID, in UpdateBacklog. The
            // CHANGED and UNITCHANGED flags stay set until the backlog is released.
            if (IsUpdatingInhibited)
            {
                if (!UpdateBacklog.Contains(ObjectOriginal.ID))
                    UpdateBacklog.Add(ObjectOriginal.ID);
            }
            else
            {
                ObjectOriginal.ClearFlag(ComStatusFlags.CHANGED);
                ObjectOriginal.ClearFlag(ComStatusFlags.UNITCHANGED);
                // Listeners get a clone, so handlers cannot change the live object.
                ComObjectValue Object = ObjectOriginal.Clone();

                if (ObjectOriginal.HasFlag(ComStatusFlags.ISARRAY))
                {
                    // Array registers report the current value of their pointer object as the
                    // position number, so PointerID must exist in the table.
                    uint PositionNo = Get(ObjectOriginal.PointerID).GetValue<uint>();
                    if (ArrayRegisterChanged != null)
                        ArrayRegisterChanged(this, Object, PositionNo, ObjectOriginal.PointerID);
                }
                else
                {
                    if (RegisterChanged != null)
                        RegisterChanged(this, Object);

                    // Only non-array objects feed CurrentState, and a status event follows only if
                    // a tracked field changed.
                    bool StateChanged = UpdateCurrentStateFromComObject(Object);

                    if (StateChanged)
                        SendStatusChangedEvent();
                }
            }
        }


		/// <summary>
		/// Sends the status changed event.
		/// </summary>
        private void SendStatusChangedEvent()
        {
            // The mode, limits and IDENT state are rebuilt from the current objects on every
            // status event, because UpdateCurrentStateFromComObject only detects changes to these
            // fields and does not store them.
            CurrentState.IlmuErrorCount = CurrentErrorCodes.Count;
            CurrentState.BetriebsArt = (BetriebsArt)(int)Get(ComObjectType.BETRIEBSART).GetValue<uint>();
            CurrentState.MinPosition = Get(ComObjectType.SWENDSWITCHMINIMUMH).GetValue<double>();
            CurrentState.MaxPosition = Get(ComObjectType.SWENDSWITCHMAXIMUMH).GetValue<double>();
            var MokStatus = Get(ComObjectType.IDENTMOKSTATUS).GetValue<int>();
            // The low byte holds the status and the high byte the error, kept unshifted. For
            // example, 0x0203 gives status 0x03 and error 0x0200.
            CurrentState.IdentMOKStatus = (IdentMOKStatus)(MokStatus & 0xFF);
            CurrentState.IdentMOKError = (IdentMOKError)(MokStatus & 0xFF00);
            if (StatusChanged != null)
                StatusChanged(this, CurrentState);
        }


		/// <summary>
		/// Updates the current state from com object.
		/// </summary>
		/// <returns><c>true</c>, if current state from com object was updated, <c>false</c> otherwise.</returns>
		/// <param name="c">Changed com object value.</param>
        private bool UpdateCurrentStateFromComObject(ComObjectValue c)
        {
            bool Changed = false;
            switch (c.ID)
            {
                case ComObjectType.STATUSWORD:
                    // Only STATUSWORD and POSACTUAL are stored here; the other cases only flag a
                    // change for SendStatusChangedEvent to copy.
                    StatusWord Status = (StatusWord)(int)c.GetValue<uint>();
                    if (CurrentState.StatusWord != Status)
                    {
                        CurrentState.StatusWord = Status;
                        Changed = true;
                    }
                    break;
                case ComObjectType.BETRIEBSART:
                    BetriebsArt Mode = (BetriebsArt)(int)c.GetValue<uint>();
                    if (CurrentState.BetriebsArt != Mode)
                    {
                        Changed = true;
                    }
                    break;
                case ComObjectType.SWENDSWITCHMINIMUMH:
                    double MinPosition = c.GetValue<double>();
                    if (CurrentState.MinPosition != MinPosition)
                    {
                        Changed = true;
                    }
                    break;
                case ComObjectType.SWENDSWITCHMAXIMUMH:
                    double MaxPosition = c.GetValue<double>();
                    if (CurrentState.MaxPosition != MaxPosition)
                    {
                        Changed = true;
                    }
                    break;
                case ComObjectType.POSACTUAL:
                    double CurrentPosition = c.GetValue<double>();
                    if (CurrentState.CurrentPosition != CurrentPosition)
                    {
                        CurrentState.CurrentPosition = CurrentPosition;
                        Changed = true;
                    }
                    break;
                case ComObjectType.IDENTMOKSTATUS:
                    IdentMOKStatus MokStatus = (IdentMOKStatus)(c.GetValue<int>() & 0xFF);
                    IdentMOKError MokError = (IdentMOKError)(c.GetValue<int>() & 0xFF00);
                    if (CurrentState.IdentMOKStatus != MokStatus)
                    {
                        Changed = true;
                    }
                    if (CurrentState.IdentMOKError != MokError)
                    {
                        Changed = true;
                    }

                    break;
            }
            return Changed;
        }








        private void RaiseComObjectChangedEvent(ComObjectType ID)
        {
            if (ComObjects.ContainsKey(ID))
            {
                RaiseComObjectChangedEvent(ComObjects[ID]);
            }
        }

        private void RaiseComObjectUnitChangedEvent(ComObjectType ID)
        {
            if (ComObjects.ContainsKey(ID))
            {
                RaiseComObjectUnitChangedEvent(ComObjects[ID]);
            }
        }

        /// <summary>
        /// The clone is taken before the flags are cleared, so listeners still see CHANGED and
        /// UNITCHANGED. The value-changed path clears them before cloning instead.
        /// </summary>
        private void RaiseComObjectUnitChangedEvent(ComObject ObjectOriginal)
        {
            ComObjectValue Object = ObjectOriginal.Clone();
            ObjectOriginal.ClearFlag(ComStatusFlags.CHANGED);
            ObjectOriginal.ClearFlag(ComStatusFlags.UNITCHANGED);

            if (RegisterUnitChanged != null)
                RegisterUnitChanged(this, Object);
        }





        /// <summary>
        /// Saves the feed-constant-dependent data of positions 0 to 254 along with the controller
        /// serial, so the backup can be matched to the drive it came from. Any earlier backup is
        /// discarded first.
        /// </summary>
        private void BackupPositionsBeforeTotalFeedConstantChanges()
        {
            BackupControllerSerial = SerialNumber;
            PositionDataBackup.Clear();
            PositionInfo pos = null;
            for (int i = 0; i < 255; i++)
            {
                pos = ReadPositionTotalFeedConstantDependables(i);
                PositionDataBackup[pos.Index] = pos.Clone();
            }
        }

        /// <summary>
        /// Keeps the most recent failure. An OK result never overwrites an earlier error.
        /// </summary>
        private void ExecuteAndMergeError(ref LogErrorCodes e, LogErrorCodes newe)
        {
            if (newe != LogErrorCodes.OK)
                e = newe;
        }

        /// <summary>
        /// Writes and returns the safety distance. Drives with a limit-switch product number always
        /// use the limit-switch distance. Otherwise the current linear unit's value is used, and
        /// the limit-switch distance is the fallback when no unit data exists.
        /// </summary>
        private double CalculateAndSetSecurityDistance()
        {
            if (Get(ComObjectType.PRODNOLIMITSWITCH).GetValue<int>() != 0)
            {
                WriteComObject(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
                return SECURITYDISTANCE_LIMITSWITCH;
            }

            LinearUnitData lmu = GetCurrentLMUData();
            if (lmu != null)
            {
                WriteComObject(ComObjectType.SECURITYDISTANCE, lmu.SecurityDistance);
                return lmu.SecurityDistance;
            }

            WriteComObject(ComObjectType.SECURITYDISTANCE, SECURITYDISTANCE_LIMITSWITCH);
            return SECURITYDISTANCE_LIMITSWITCH;
        }

        internal List<ComObject> GetComObjectListInternal()
        {
            return ComObjects.Values.OrderBy(x => x.ID).ToList();
        }


        /// <summary>
        /// Events are paused for the whole load and resumed even if it throws. Any exception is
        /// logged and returned as NoRead_UnknownError.
        /// </summary>
        private LogErrorCodes LoadAllComObjectsFromController(bool includePositions = false)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            PauseUpdating();
            try
            {
                ReadAllComObjectsFromController(0);
                if (includePositions)
                {
                    for (int i = 0; i < ControllerCore.MAXPOSITIONS; i++)
                        ReadPosition(i);
                }
                CheckObjects();
                RaiseEventForAllComObjects();
            }
            catch (Exception ex)
            {
                LogEvent("Loading all objects from the controller failed", (int)LogErrorCodes.NoRead_UnknownError, true, LogType.Error, ex);
                ret = LogErrorCodes.NoRead_UnknownError;
            }
            ResumeUpdating();
            return ret;
        }



        private LogErrorCodes WriteAllChangedComObjectsToController()
        {
            return WriteAllComObjectsToController(ComStatusFlags.PARAMCHANGED);
        }

        private void RestoreObjects()
        {
            foreach (ComObject Object in ComObjects.Values)
            {
                if (Object.HasFlag(ComStatusFlags.RESTORE))
                {
                    Object.RestoreBackup();
                    SendComObjectToController_Internal(Object);
                }
            }
        }

        /// <summary>
        /// PROFICOMM is first written to the controller as 0x10000, then only the local value is
        /// restored; the controller keeps 0x10000. The result of that write starts the error code
        /// and can be replaced by later failures. Objects are written if they carry Flags, or all
        /// eligible ones when Flags is 0.
        /// </summary>
        private LogErrorCodes WriteAllComObjectsToController(ComStatusFlags Flags)
        {
            LogErrorCodes le;

            // Special: We have to set the communication Parameters to default...
            ComObject ProfiComm = ComObjects[ComObjectType.PROFICOMM];
            uint SaveProfiComm = ProfiComm.GetValue<uint>();
            le = WriteComObject(ProfiComm, 0x10000);
            ProfiComm.SetValue(SaveProfiComm);

            foreach (ComObject Object in ComObjects.Values)
            {
                if (Object.Index != 0 &&
                    Object.Category != 0 &&
                    !Object.HasFlag(ComStatusFlags.NOWRITE) &&
                    !Object.HasFlag(ComStatusFlags.VOLATILE) &&
                    !Object.HasFlag(ComStatusFlags.READONLY))
                {
                    if (Object.HasFlag(Flags) || Flags == 0)
                    {
                        lock (Object.DataLocker)
                        {
                            if (Object.ID == ComObjectType.POSCONTROLDEADRANGENEGH)
                            {
                                // Same zero-to-minus-one rule as in
                                // SendComObjectToController_Internal. It is applied here under the
                                // object's lock, and it also changes the stored values, not just
                                // the values sent.
                                if (Object.GetValue<double>() == 0 && ComObjects[(ComObjectType)((int)Object.ID + 1)].GetValue<double>() == 0)
                                {
                                    Object.SetValue(-1);
                                    ComObjects[(ComObjectType)((int)Object.ID + 1)].SetValue(-1);
                                }
                            }

                            LogErrorCodes ile = SendComObjectToController_Internal(Object);
                            if (ile != LogErrorCodes.OK)
                                le = ile;
                        }
                    }
                }
                else if (Object.Index == 0 && 
                    Object.OutUnitType == ComUnitType.STRING)
                {
                    LogErrorCodes ile = WriteComObject(Object);
                    if (ile != LogErrorCodes.OK)
                        le = ile;
                }
            }
            return le;
        }
    }
}
