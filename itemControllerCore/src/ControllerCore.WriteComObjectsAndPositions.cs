/*
 * Writes communication objects to a connected motor controller and keeps a local cache of numbered
 * positioning records in step with what is written. Typed writes look the object up in ComObjects.
 * Raw index and subindex writes go to Connection.WriteComObjectToController, whose result code
 * becomes a LogErrorCodes value and a log entry. Every position operation first writes
 * POSITIONPOINTER to select a record and then writes that record's fields under
 * PointerAccessLocker, updating the PositionData entry as it goes. When the pointer write
 * succeeds, PositionChanged is raised with a clone of the cached record. A separate routine runs a
 * fixed calibration and commissioning sequence for a motor, and most public methods have an Async
 * twin.
 */
#region Using directives

using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using log4net.Core;
using item.Logger;

#endregion
using System.Threading.Tasks;
using System.IO.Ports;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region MotorParameters

        /// <summary>
        /// Runs a fixed calibration and commissioning sequence for the motor identified by
        /// ProductNumber and ends with the encoder save command. Each step's result is passed
        /// through ExecuteAndMergeError into ret, and no step returns early, so every later step
        /// still runs after a failing one and the caller sees the merged code. Only a product
        /// number with no GetMotorData entry, or an exception, cuts the sequence short.
        /// </summary>
        public LogErrorCodes WriteMotorParametersToAngleEncoder(int ProductNumber)
        {
            try
            {
                // A null from GetMotorData is the one precondition checked, and it is checked
                // before any command is sent to the controller.
                var motor = GetMotorData(ProductNumber);
                if (motor == null)
                {
                    LogEvent("WriteMotorParameters failed - motor not found in product list", (int)LogErrorCodes.MotorParameters_MotorNotFound, true, LogType.Error,
                        null);
                    return LogErrorCodes.MotorParameters_MotorNotFound;
                }

                var ret = LogErrorCodes.OK;
                // ClearWarningsAndErrors is repeated before each calibration, enable and
                // referencing step, so each of those steps starts with warnings and errors
                // cleared.
                ExecuteAndMergeError(ref ret, ClearWarningsAndErrors());
                LogEvent("Loading Current Parameters", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, SendEncoderCommand(EncoderCommand.LOAD_PARAMETERS_AND_INIT_POS));

                LogEvent("Calibrating angle encoder", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, ClearWarningsAndErrors());
                ExecuteAndMergeError(ref ret, SendMovementCommandToController(MovementMode.CalibrateAngleEncoder));

                LogEvent("Calibrating motor voltage", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, ClearWarningsAndErrors());
                ExecuteAndMergeError(ref ret, SendMovementCommandToController(MovementMode.CalibrateMotorVoltage));

                LogEvent("Enabling controller", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, ClearWarningsAndErrors());
                ExecuteAndMergeError(ref ret, SendDeviceCommandToController(IlmuCmd.EnableController));

                LogEvent("Setting reference to current position", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, ClearWarningsAndErrors());
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.OFFSETREFPOSH, 0.0));
                ExecuteAndMergeError(ref ret, SendMovementCommandToController(MovementMode.NoDriveReferencing));

                System.Threading.Thread.Sleep(1000);

                LogEvent("Writing data to angle encoder", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.MOTOR_INFO_1, ProductNumber));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.MOTOR_INFO_2, obraVels.FileVersion));
                // Packs today's local date into one integer whose decimal digits read YYYYMMDD:
                // year * 10000 + month * 100 + day, so month 3, day 7 gives year * 10000 + 307.
                var today = System.DateTime.Today.Year * 10000 + System.DateTime.Today.Month * 100 +
                            System.DateTime.Today.Day;
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.MOTOR_INFO_3, today));
                // The current limits come from the product list entry found above, so they belong
                // to the same ProductNumber written to MOTOR_INFO_1.
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.MOTORMAXCURRENT, motor.MaximumCurrent_A));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.MOTORNOMINALCURRENT, motor.NominalCurrent_A));

                LogEvent("Disabling controller", 0, true, LogType.Success, null);
                ExecuteAndMergeError(ref ret, SendDeviceCommandToController(IlmuCmd.DisableController));

                // Sent only after every object write above and after the controller is disabled;
                // moving it earlier would issue it before those writes.
                ExecuteAndMergeError(ref ret,
                    SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS));

                Thread.Sleep(1000);

                LogEvent("DONE", 0, true, LogType.Success, null);

                // Returns the merged result; a run with failing steps still logs DONE before
                // returning.
                return ret;
            }
            catch (Exception ex)
            {
                // An exception from any step ends the sequence here and is reported as
                // MotorParameters_WriteFailed instead of being rethrown.
                LogEvent("WriteMotorParameters failed", (int)LogErrorCodes.MotorParameters_WriteFailed, true, LogType.Error, ex);
            }

            return LogErrorCodes.MotorParameters_WriteFailed;
        }



        /// <summary>
        /// Changes the unit type of a known object and notifies listeners; an ObjectType missing
        /// from ComObjects is ignored with no result and no event.
        /// </summary>
        public void SetComObjectUnit(ComObjectType ObjectType, ComUnitType UnitType)
        {
            if (ComObjects.ContainsKey(ObjectType))
            {
                ComObjects[ObjectType].SetUnitType(UnitType);
                RaiseComObjectUnitChangedEvent(ObjectType);
            }
        }

        /// <summary>
        /// Each async overload runs its synchronous counterpart through TaskConverter.ToTaskAsync
        /// and awaits it with ConfigureAwait(false), so the continuation does not resume on the
        /// caller's synchronization context.
        /// </summary>
        public async Task<LogErrorCodes> WriteComObjectAsync(ComObjectValue Object) =>
            await TaskConverter.ToTaskAsync(() => WriteComObject(Object.ID, Object.GetValue())).ConfigureAwait(false);

        /// <summary>
        /// Forwards the object's ID and current value to the ComObjectType overload, so the
        /// ILMUNAME check and the enum handling apply here as well.
        /// </summary>
        public LogErrorCodes WriteComObject(ComObjectValue Object) => WriteComObject(Object.ID, Object.GetValue());

        public async Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectType, object Value) =>
            await TaskConverter.ToTaskAsync(() => WriteComObject(ObjectType, Value)).ConfigureAwait(false);

        /// <summary>
        /// Looks the type up in ComObjects and passes the stored object and the value to the
        /// object-level WriteComObject overload. Enum values are converted to int first, so an enum
        /// member is written as its numeric value. A type not in ComObjects returns
        /// NoWrite_UnknownError without logging and without contacting the controller.
        /// </summary>
        public LogErrorCodes WriteComObject(ComObjectType ObjectType, object Value)
        {
            // The range check relies on ILMUNAME1 through ILMUNAME3 being ordered in the enum; any
            // value from the first to the last is refused with an exception, not an error code.
            if (ObjectType >= ComObjectType.ILMUNAME1 && ObjectType <= ComObjectType.ILMUNAME3)
            {
                throw new Exception("WriteComObject: Trying to set ComObject 'ILMUNAME', which is READONLY. Use ControllerCore.Name instead.");
            }
            
            if (ComObjects.ContainsKey(ObjectType))
            {
                if (Value is Enum)
                    return WriteComObject(ComObjects[ObjectType], (int) Value);
                return WriteComObject(ComObjects[ObjectType], Value);
            }

            return LogErrorCodes.NoWrite_UnknownError;
        }

        public async Task<LogErrorCodes> WriteComObjectAsync(ComObjectType ObjectIndex, int index,
            ComObjectType ObjectType, object value) =>
            await TaskConverter
                .ToTaskAsync(() => WriteComObject(ObjectIndex, index, ObjectType, value)).ConfigureAwait(false);

        /// <summary>
        /// Writes index into the ObjectIndex object, then value into ObjectType, holding
        /// PointerAccessLocker so no other locked writer can change the index between the two
        /// writes. If the index write fails, its code is returned and the value is not written. If
        /// ObjectIndex is not in ComObjects, the index write is skipped and the value is still
        /// written.
        /// </summary>
        public LogErrorCodes WriteComObject(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object value)
        {
            // Monitor locks are re-entrant, so a position method that already holds
            // PointerAccessLocker can call this overload on the same thread without blocking.
            lock (PointerAccessLocker)
            {
                if (ComObjects.ContainsKey(ObjectIndex))
                {
                    var ret = WriteComObject(ComObjects[ObjectIndex],
                        index);
                    if (ret != LogErrorCodes.OK)
                        return ret;
                }

                if (ComObjects.ContainsKey(ObjectType))
                {
                    if (value is Enum)
                        return WriteComObject(ComObjects[ObjectType], (int) value);
                    return WriteComObject(ComObjects[ObjectType], value);
                }

                return LogErrorCodes.NoWrite_UnknownError;
            }
        }

        public async Task<LogErrorCodes> WriteComObjectAsync(int Index, int SubIndex, int DataSize, int Value) =>
            await TaskConverter.ToTaskAsync(() => WriteComObject(Index, SubIndex, DataSize, Value))
                .ConfigureAwait(false);

        /// <summary>
        /// Raw write by numeric index and subindex that bypasses ComObjects. Indices below 0x1000
        /// go to the Controller register and all others go to CAN; for example, 0x0FFF is
        /// Controller and 0x1000 is CAN. DataSize is cast to byte, so only its low eight bits reach
        /// the connection. Each possible result code from the connection is mapped to one
        /// LogErrorCodes value.
        /// </summary>
        public LogErrorCodes WriteComObject(int Index, int SubIndex, int DataSize, int Value)
        {
            var register = RegisterType.Controller;
            if (!(Index < 0x1000))
            {
                register = RegisterType.CAN;
            }

            var error = Connection.WriteComObjectToController(register, Index, SubIndex, Value, (byte) DataSize);
            if (error == (int)ParametrierResult.PARAMETRIER_OK)
            {
                LogEvent($"Write: {Index.ToString()}|{SubIndex.ToString()} = {Value.ToString()}", (int)LogErrorCodes.WriteCompleted, false,
                    LogType.Debug);
                return LogErrorCodes.OK;
            }
            else if (error == (int)ParametrierResult.PARAMETRIER_CONNECTION_FAILED)
            {
                // The failure is logged, and ComStatus is set to TRYCONNECTION, only while
                // IsConnected is true; otherwise NoWrite_ConnectionFailed is returned without a
                // log entry.
                if (IsConnected)
                {
                    this.ComStatus = item.ControllerCore.ComStatus.TRYCONNECTION;
                    LogEvent(
                        $"ComObject: 0x{Index:X4}:{SubIndex} = {Value} - Unable to write - Connection failed",
                        (int)LogErrorCodes.NoWrite_ConnectionFailed, true,
                        LogType.Error);
                }

                return LogErrorCodes.NoWrite_ConnectionFailed;
            }

            else if (error == (int)ParametrierResult.PARAMETRIER_ERROR)
            {
                // The connection's error value is cast to ComError after the failed write, so the
                // log shows the enum name, or the plain number for a value the enum does not
                // define.
                var code = (ComError) this.GetConnectionErrorValue();
                LogEvent($"ComObject: 0x{Index:X4}:{SubIndex} = {Value} - Unable to write - Error: {code.ToString()}",
                    (int)LogErrorCodes.NoWrite_ErrorReturned, true,
                    LogType.Error);


                return LogErrorCodes.NoWrite_ErrorReturned;
            }
            else if (error == (int)ParametrierResult.PARAMETRIER_UNKNOWN_ERROR)
            {
                var code = (ComError) this.GetConnectionErrorValue();
                LogEvent(
                    $"ComObject: 0x{Index:X4}:{SubIndex} = {Value} - Unable to write - Unknown error: {code.ToString()}",
                    (int)LogErrorCodes.NoWrite_UnknownError, true,
                    LogType.Error);
                return LogErrorCodes.NoWrite_UnknownError;
            }

            // Any result code not matched above is logged and returned as an unknown error.
            LogEvent($"ComObject: 0x{Index:X4}:{SubIndex} = {Value} - Unable to write - Unknown error.", (int)LogErrorCodes.NoWrite_UnknownError, true,
                LogType.Error);
            return LogErrorCodes.NoWrite_UnknownError;
        }

        #endregion

        #region PositionData

        public async Task<LogErrorCodes> WritePositionDataAsync(int PositionIndex, PositionInfo PositionData, bool sic = false) =>
            await TaskConverter.ToTaskAsync(() => WritePositionData(PositionIndex, PositionData, sic))
                .ConfigureAwait(false);
        
        /// <summary>
        /// Writes every field of data to record PositionIndex and stores data as the cache entry.
        /// If the pointer write fails, NoWrite_ErrorReturned is returned and no field is written. A
        /// failure in a later field write is merged into ret, and the remaining fields are still
        /// written.
        /// </summary>
        public LogErrorCodes WritePositionData(int PositionIndex, PositionInfo data, bool sic = false)
        {
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                LogEvent("WritePositionData: " + PositionIndex, 0, true, LogType.Debug, null);
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                PositionData[PositionIndex] = data;

                // Unless sic is true, an end position of exactly 0 is written as 0.001; with sic
                // the zero is written unchanged. ResetPosition and SetPosition use the same
                // replacement.
                if (!sic)
                {
                    if (data.Endpos == 0)
                    {
                        data.Endpos = 0.001;
                    }
                }

                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD, data.Controlword));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCURRENTGAIN, data.CurrentGain));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSUCCESSOR, data.Successor));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDH, data.Endpos));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSPEED, data.Speed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDSPEED, data.Endspeed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONACCEL, data.Accel));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONDECEL, data.Decel));

                ExecuteAndMergeError(ref ret,
                    WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, data.TriggerRemainingDistance));
                ExecuteAndMergeError(ref ret,
                    WriteComObject(ComObjectType.POSITIONRESTZEITTRIGGER, data.TriggerRemainingTime));

                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONANFAHRVERZOEGERUNG, data.StartDelay));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONRUCKFREI, data.JerkFree));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD2, data.Controlword2));

                ExecuteAndMergeError(ref ret,
                    WriteComObject(ComObjectType.POSITIONDREHMOMENTSCHWELLE, data.TorqueThreshold));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONTOLERANZZEIT, data.ToleranceTime));


                // Index and the read timestamps are set after the writes, and they are refreshed
                // even when ret already holds an error.
                data.Index = PositionIndex;
                // LastReadCompletely is set to now plus a random whole number of minutes from 0 to
                // n - 1, where n = (int)(0.5 * CacheValidIntervalInMins), doubled before
                // truncation when IsInvalid. With CacheValidIntervalInMins = 60, that is 0 to 29
                // minutes, or 0 to 59 for an invalid entry. A product below 1 gives n = 0 and an
                // offset of 0. Records written together therefore get spread-out timestamps.
                data.LastReadCompletely =
                    System.DateTime.UtcNow +
                    TimeSpan.FromMinutes(this.rand.Next((int) (0.5 * CacheValidIntervalInMins *
                                                               (data.IsInvalid ? 2 : 1))));
                data.LastReadSuccessor = System.DateTime.UtcNow;
                data.LastReadEndpos = System.DateTime.UtcNow;
            }

            // PositionChanged is raised after the lock is released, with data.Clone(), so handlers
            // run without PointerAccessLocker held.
            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> DeletePositionAsync(int PositionIndex) =>
            await TaskConverter.ToTaskAsync(() => DeletePosition(PositionIndex)).ConfigureAwait(false);

        /// <summary>
        /// Replaces the cache entry with a new default PositionInfo and writes seven of its fields:
        /// controlword, successor, end position, speed, end speed, acceleration and deceleration.
        /// ResetPosition writes more of the defaults and keeps some values from the controller.
        /// </summary>
        public LogErrorCodes DeletePosition(int PositionIndex)
        {
            PositionInfo data = null;
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                LogEvent("DeletePosition: " + PositionIndex, 0, true, LogType.Debug, null);
                // The pointer is written before the cache entry is replaced, so if that write fails
                // the method returns with the cache unchanged, and no PositionChanged is raised.
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // Index is set on the new instance, so both the cached entry and the clone sent to
                // PositionChanged carry the record number.
                PositionData[PositionIndex] = new PositionInfo(TotalFeedConstant) { Index = PositionIndex };
                data = PositionData[PositionIndex];

                data.LastReadCompletely =
                    System.DateTime.UtcNow +
                    TimeSpan.FromMinutes(this.rand.Next((int) (0.5 * CacheValidIntervalInMins *
                                                               (data.IsInvalid ? 2 : 1))));
                data.LastReadSuccessor = System.DateTime.UtcNow;
                data.LastReadEndpos = System.DateTime.UtcNow;

                // Endpos is sent exactly as the default instance holds it, because this path has
                // no zero-to-0.001 replacement.
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD, data.Controlword));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSUCCESSOR, data.Successor));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDH, data.Endpos));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSPEED, data.Speed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDSPEED, data.Endspeed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONACCEL, data.Accel));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONDECEL, data.Decel));
            }

            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> DeleteAllPositionsAsync() =>
            await TaskConverter.ToTaskAsync(() => DeleteAllPositions()).ConfigureAwait(false);

        /// <summary>
        /// Clears records 0 to 255, taking the lock once per record, so other locked callers may
        /// run between records. A record whose pointer write fails is skipped: nothing is added to
        /// the result, no event is raised and progress is not updated.
        /// </summary>
        public LogErrorCodes DeleteAllPositions()
        {
            var output = LogErrorCodes.OK;
            LogEvent("DeleteAllPositions", 0, true, LogType.Debug, null);

            PositionCachePercentage = 0;
            PositionInfo position = null;
            for (var i = 0; i < 256; i++)
            {
                lock (PointerAccessLocker)
                {
                    if (WriteComObject(ComObjectType.POSITIONPOINTER, i) !=
                        LogErrorCodes.OK)
                        continue;

                    ExecuteAndMergeError(ref output, WriteComObject(ComObjectType.POSITIONCONTROLWORD, 0));

                    ExecuteAndMergeError(ref output, WriteComObject(ComObjectType.POSITIONSUCCESSOR, 0));
                    // Record 0 is fully rebuilt through ResetPosition, which takes the
                    // already-held lock again and reads back the successor and controlword just
                    // written as 0. ResetPosition raises its own PositionChanged, here while this
                    // loop still holds the lock. position is set to null so the loop does not
                    // raise a second event.
                    if (i == 0)
                    {
                        position = null;
                        ResetPosition(0);
                    }
                    else
                    {
                        // Other records only have their cached controlword, successor and end
                        // position zeroed; the other cached and controller fields keep their
                        // values. The end position is written as 0.0 here, without the 0.001
                        // replacement used in other methods.
                        position = GetCachedPosition(i);
                        position.Controlword = (PositionControlword) 0;
                        position.Successor = 0;
                        position.Endpos = 0;
                        ExecuteAndMergeError(ref output, WriteComObject(ComObjectType.POSITIONENDH, 0.0));
                    }
                }

                // position always holds this iteration's record here, because a skipped record
                // continues before reaching this line.
                if(position != null)
                    PositionChanged?.Invoke(this, position.Clone());
                // Progress after record i is (int)(i / 256.0 * 100), clamped to 0 to 100: record
                // 128 gives 50 and the last record, 255, gives 99, so this loop never sets 100
                // itself.
                PositionCachePercentage = Math.Min(100,
                    Math.Max(0, (int) (i / (double) 256 * 100)));
            }

            return output;
        }

        /// <summary>
        /// Empties the cache, resets CacheReads and sets LastCachedPositionIndex to -1, which is
        /// below every record index. It takes the same lock as the position writers, so none of
        /// them runs while the cache is being cleared.
        /// </summary>
        private void ClearPositionData()
        {
            lock (PointerAccessLocker)
            {
                this.PositionData.Clear();
                this.CacheReads = 0;
                this.LastCachedPositionIndex = -1;
            }
        }

        public async Task<LogErrorCodes> ResetPositionAsync(int PositionIndex) =>
            await TaskConverter.ToTaskAsync(() => ResetPosition(PositionIndex)).ConfigureAwait(false);

        /// <summary>
        /// Rebuilds record PositionIndex from a new default PositionInfo but keeps two values from
        /// the controller: the successor word as is, and the low six bits of the controlword. Every
        /// other written field comes from the defaults, with Endpos forced to 0.001. If the pointer
        /// write fails, NoWrite_ErrorReturned is returned and the cache is unchanged.
        /// </summary>
        public LogErrorCodes ResetPosition(int PositionIndex)
        {
            PositionInfo data = null;
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                LogEvent("ResetPosition: " + PositionIndex, 0, true, LogType.Debug, null);
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                PositionData[PositionIndex] = new PositionInfo(TotalFeedConstant) { Index = PositionIndex };
                data = PositionData[PositionIndex];

                data.LastReadCompletely =
                    System.DateTime.UtcNow +
                    TimeSpan.FromMinutes(this.rand.Next((int) (0.5 * CacheValidIntervalInMins *
                                                               (data.IsInvalid ? 2 : 1))));
                data.LastReadSuccessor = System.DateTime.UtcNow;
                data.LastReadEndpos = System.DateTime.UtcNow;

                //Read Successor value, that should not change when reading a new position
                data.Successor = this.GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR);
                //Read Controlword, that should not change but be disabled when reading a new position
                data.Controlword = (PositionControlword) this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                // Masking with 0b111111 keeps bits 0 to 5 and clears all higher bits; for example,
                // a read value of 0b11010110 (214) becomes 0b010110 (22).
                data.ControlwordInt32 = data.ControlwordInt32 & 0b111111;
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD, data.ControlwordInt32));

                // Endpos is set to 0.001 instead of the default, the same zero replacement
                // WritePositionData applies.
                data.Endpos = 0.001;
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCURRENTGAIN, data.CurrentGain));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDH, data.Endpos));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSPEED, data.Speed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDSPEED, data.Endspeed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONACCEL, data.Accel));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONDECEL, data.Decel));

                ExecuteAndMergeError(ref ret,
                    WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, data.TriggerRemainingDistance));
                ExecuteAndMergeError(ref ret,
                    WriteComObject(ComObjectType.POSITIONRESTZEITTRIGGER, data.TriggerRemainingTime));

                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONANFAHRVERZOEGERUNG, data.StartDelay));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONRUCKFREI, data.JerkFree));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD2, data.Controlword2));

                ExecuteAndMergeError(ref ret,
                    WriteComObject(ComObjectType.POSITIONDREHMOMENTSCHWELLE, data.TorqueThreshold));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONTOLERANZZEIT, data.ToleranceTime));
            }

            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> SetPositionAsync(int PositionIndex, PositioningMode Modus, double Ziel,
            double Speed, double Accel, double Ruck = 5, int Successor1 = -1, int Successor2 = -1,
            double EndSpeed = 0) =>
            await TaskConverter.ToTaskAsync(() =>
                SetPosition(PositionIndex, Modus, Ziel, Speed, Accel, Ruck, Successor1, Successor2, EndSpeed))
                .ConfigureAwait(false);

        /// <summary>
        /// Sets the end position, speed, acceleration, jerk value and end speed of one record, and
        /// rebuilds its controlword from the value on the controller. A Successor1 or Successor2
        /// below 0 means that successor is not given; how many are given decides the successor mode
        /// and which successor halves are written. Decel is written and cached with the Accel
        /// value. In the cached record only the values written here change.
        /// </summary>
        public LogErrorCodes SetPosition(int PositionIndex, PositioningMode Modus, double Ziel, double Speed,
            double Accel, double Ruck = 5, int Successor1 = -1, int Successor2 = -1, double EndSpeed = 0)
        {
            PositionInfo data = null;
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                LogEvent("SetPosition: " + PositionIndex, 0, true, LogType.Debug, null);
                // The cached record is fetched before the pointer write; if that write fails, the
                // record stays unchanged and no event is raised.
                data = GetCachedPosition(PositionIndex);

                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // The controlword is read from the controller after the pointer write, so the
                // edits below start from the stored bits of the selected record, not from the
                // cache.
                var ControlwordInt32 =
                    this.GetComObjectValue<uint>(
                        ComObjectType
                            .POSITIONCONTROLWORD);

                //Construct a positioninfo-instance with unknown values from controller to decide SuccessorMode
                var tempToDecideSuccessor = new PositionInfo(TotalFeedConstant)
                {
                    Controlword = (PositionControlword) ControlwordInt32
                };
                // Both successors given (>= 0) gives Dynamic, exactly one gives Static, and none
                // gives None. The resulting controlword is then read back from the temporary
                // instance through ControlwordInt32.
                if (Successor1 >= 0 && Successor2 >= 0)
                {
                    tempToDecideSuccessor.SuccessorMode = SuccessorMode.Dynamic;
                }
                else if (Successor1 >= 0 || Successor2 >= 0)
                {
                    tempToDecideSuccessor.SuccessorMode = SuccessorMode.Static;
                }
                else
                {
                    tempToDecideSuccessor.SuccessorMode = SuccessorMode.None;
                }

                ControlwordInt32 = tempToDecideSuccessor.ControlwordInt32;

                // The WP modes change only bits 2 to 4, and the Pos modes change only bits 0 and
                // 1; any other Modus leaves the word as the successor step produced it. For
                // example, WPAppendAfterWP on a word of 0 leaves bit 2 clear and sets bits 3 and
                // 4, giving 0b11000 (24).
                switch (Modus)
                {
                    case PositioningMode.WPAppendAfterSet:
                        // WP-Ende wird erst nach dem Satz gestartet
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 2);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 3);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 4);
                        break;

                    case PositioningMode.WPAppendAfterWP:
                        // WP-Ende wird gleich nach dem vorhergehend gestarteten Satz gestartet
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 2);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 3);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 4);
                        break;

                    case PositioningMode.WPEndAfterSet:
                        // WP-Ende beendet den ganzen Verfahrsatz sofort
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 2);
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 3);
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 4);
                        break;

                    case PositioningMode.WPIgnore:
                        // WPs werden in dem Verfahrsatz auf keinen Fall gestartet
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 2);
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 3);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 4);
                        break;

                    case PositioningMode.WPReplace:
                        // WP-Ende wird sofort gestartet
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 2);
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 3);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 4);
                        break;

                    case PositioningMode.PosIgnore:
                        // Aktuelle Zielposition wird ignoriert
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 0);
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 1);
                        break;

                    case PositioningMode.PosReplace:
                        // Aktuelle Zielposition wird durch diese Zielposition ersetzt
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 0);
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 1);
                        break;

                    case PositioningMode.PosAppend:
                        // Diese Zielposition übernimmt die aktuelle Zielposition
                        ControlwordInt32 = Bit.Unset(ControlwordInt32, 0);
                        ControlwordInt32 = Bit.Set(ControlwordInt32, 1);
                        break;
                }

                // ret is assigned here, not merged, so this controlword result is the starting
                // value for the merges that follow. The cache takes the new word even if this
                // write failed.
                ret = WriteComObject(ComObjectType.POSITIONCONTROLWORD, ControlwordInt32);
                data.ControlwordInt32 = ControlwordInt32;

                // A target of exactly 0 is written and cached as 0.001, the same replacement
                // WritePositionData makes when sic is false.
                if (Ziel == 0) Ziel = 0.001;

                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDH, Ziel));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSPEED, Speed));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONACCEL, Accel));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONDECEL, Accel));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONRUCKFREI, Ruck));
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDSPEED, EndSpeed));

                data.Endpos = Ziel;
                data.Speed = Speed;
                data.Accel = Accel;
                data.Decel = Accel;
                data.JerkFree = Ruck;
                data.Endspeed = EndSpeed;
                data.LastReadEndpos = System.DateTime.UtcNow;

                // When both successors are given, they are packed into one word with Successor2 in
                // the upper 16 bits: Successor1 = 5 and Successor2 = 12 give (12 << 16) + 5 =
                // 786437. Successor1 is expected to fit in 16 bits; a larger value adds into the
                // upper half.
                if (Successor1 >= 0 || Successor2 >= 0)
                {
                    if (Successor1 >= 0 && Successor2 >= 0)
                    {
                        var successors = (uint) ((Successor2 << 16) + Successor1);
                        ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSUCCESSOR, successors));
                        data.Successor = successors;
                        data.LastReadSuccessor = System.DateTime.UtcNow;
                    }
                    else
                    {
                        // With only one successor given, the controller's current successor word
                        // supplies the other one. The given successor is set on a temporary
                        // PositionInfo initialised with that word, and the temporary's combined
                        // Successor is written and cached.
                        var old = this.GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR);
                        var successorInfo = new PositionInfo(TotalFeedConstant) { Successor = old };

                        if (Successor1 >= 0)
                            successorInfo.Successor1 = (uint) Successor1;
                        else
                            successorInfo.Successor2 = (uint) Successor2;

                        ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSUCCESSOR, successorInfo.Successor));
                        data.Successor = successorInfo.Successor;
                        data.LastReadSuccessor = System.DateTime.UtcNow;
                    }
                }
            }

            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> SetPositionSuccessorsAsync(int PositionIndex, int Successor1 = -1,
            int Successor2 = -1) =>
            await TaskConverter.ToTaskAsync(() => SetPositionSuccessors(PositionIndex, Successor1, Successor2))
                .ConfigureAwait(false);

        /// <summary>
        /// Writes only the successor word of one record, with the same packing and single-successor
        /// merge as SetPosition. With both arguments below 0 nothing is written, but the pointer is
        /// still moved and PositionChanged is still raised with the unchanged cached record.
        /// </summary>
        public LogErrorCodes SetPositionSuccessors(int PositionIndex, int Successor1 = -1, int Successor2 = -1)
        {
            PositionInfo data = null;
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                LogEvent("SetPositionSuccessors: " + PositionIndex, 0, true, LogType.Debug, null);
                data = GetCachedPosition(PositionIndex);
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                if (Successor1 >= 0 || Successor2 >= 0)
                {
                    if (Successor1 >= 0 && Successor2 >= 0)
                    {
                        var successors = (uint) ((Successor2 << 16) + Successor1);
                        ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSUCCESSOR, successors));
                        data.Successor = successors;
                        data.LastReadSuccessor = System.DateTime.UtcNow;
                    }
                    else
                    {
                        var old = this.GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR);
                        var successorInfo = new PositionInfo(TotalFeedConstant) { Successor = old };

                        if (Successor1 >= 0)
                            successorInfo.Successor1 = (uint) Successor1;
                        else
                            successorInfo.Successor2 = (uint) Successor2;

                        ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONSUCCESSOR, successorInfo.Successor));
                        data.Successor = successorInfo.Successor;
                        data.LastReadSuccessor = System.DateTime.UtcNow;
                    }
                }
            }

            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> SetPositionControlwordBitAsync(int PositionIndex, PositionControlword bit,
            bool IsSet) =>
            await TaskConverter.ToTaskAsync(() => SetPositionControlwordBit(PositionIndex, bit, IsSet))
                .ConfigureAwait(false);

        /// <summary>
        /// Read-modify-write of the controlword: the current value is read from the controller, the
        /// bits of the enum value are set or cleared, and the result is written and cached. Because
        /// the enum value is used as a mask, a combined flag value changes all of its bits at once;
        /// for example, mask 0x10 turns 0x03 into 0x13 when setting and turns 0x13 into 0x03 when
        /// clearing.
        /// </summary>
        public LogErrorCodes SetPositionControlwordBit(int PositionIndex, PositionControlword bit, bool IsSet)
        {
            PositionInfo data = null;
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                LogEvent("SetPositionControlwordBit: " + PositionIndex, 0, true, LogType.Debug, null);
                data = GetCachedPosition(PositionIndex);

                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                var oldValue = this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                if (IsSet)
                {
                    oldValue |= (uint) bit;
                }
                else
                {
                    oldValue &= ~(uint) bit;
                }

                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD, oldValue));
                // The cache takes the new value even when the write failed, because the write
                // result is only merged into ret and never checked.
                data.ControlwordInt32 = oldValue;
            }

            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> SetPositionControlword2BitAsync(int PositionIndex, PositionControlword2 bit,
            bool IsSet) =>
            await TaskConverter.ToTaskAsync(() => SetPositionControlword2Bit(PositionIndex, bit, IsSet))
                .ConfigureAwait(false);

        /// <summary>
        /// Same read-modify-write as SetPositionControlwordBit, but on the second controlword and
        /// the Controlword2Int32 cache field. Here the debug log entry is written before the lock
        /// is taken.
        /// </summary>
        public LogErrorCodes SetPositionControlword2Bit(int PositionIndex, PositionControlword2 bit, bool IsSet)
        {
            LogEvent("SetPositionControlword2Bit: " + PositionIndex, 0, true, LogType.Debug, null);
            PositionInfo data = null;
            var ret = LogErrorCodes.OK;

            lock (PointerAccessLocker)
            {
                data = GetCachedPosition(PositionIndex);

                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) !=
                    LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                var oldValue = this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD2);

                if (IsSet)
                {
                    oldValue |= (uint) bit;
                }
                else
                {
                    oldValue &= ~(uint) bit;
                }

                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONCONTROLWORD2, oldValue));
                data.Controlword2Int32 = oldValue;
            }

            PositionChanged?.Invoke(this, data.Clone());

            return ret;
        }

        public async Task<LogErrorCodes> SetPositionSuccessorModeAsync(int PositionIndex, SuccessorMode mode) =>
            await TaskConverter.ToTaskAsync(() => SetPositionSuccessorMode(PositionIndex, mode)).ConfigureAwait(false);
        #endregion
    }
}
