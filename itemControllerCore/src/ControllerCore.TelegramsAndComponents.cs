using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;


namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable  {

        #region IO
        public LogErrorCodes SetDigitalOutput(DigitalOut Which, Boolean Value)
        {
            var ret = LogErrorCodes.OK;

            if (Which <= DigitalOut.A3)
            {
                // Each function register holds four outputs, one byte each. Output n lives in
                // register n / 4, byte n % 4. For example, A5 is register 2, byte 1, mask 0xFF00.
                // This relies on the DigitalOut values being consecutive from A0 = 0.
                Int32 val = (Int32)GetComObjectValue<UInt32>(ComObjectType.DIGITALOUTFUNCTIONS);
                //First remove the old value
                val &= ~(0xFF << ((Int32)Which * 8));
                // Switching off leaves the cleared byte at 0, and switching on writes 12 into it.
                // The other three outputs of the register are kept unchanged.
                if (Value)
                {
                    //set our bit
                    val += 12 << ((Int32)Which * 8);
                }
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS, (UInt32)val);
            }
            else if (Which <= DigitalOut.A7)
            {
                Int32 val = (Int32)GetComObjectValue<UInt32>(ComObjectType.DIGITALOUTFUNCTIONS2);
                //First remove the old value
                val &= ~(0xFF << (((Int32)Which - 4) * 8));
                if (Value)
                {
                    //set our bit
                    val += 12 << (((Int32)Which - 4) * 8);
                }
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS2, (UInt32)val);
            }
            else if (Which <= DigitalOut.A11)
            {
                Int32 val = (Int32)GetComObjectValue<UInt32>(ComObjectType.DIGITALOUTFUNCTIONS3);
                //First remove the old value
                val &= ~(0xFF << (((Int32)Which - 8) * 8));
                if (Value)
                {
                    //set our bit
                    val += 12 << (((Int32)Which - 8) * 8);
                }
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS3, (UInt32)val);
            }
            else if (Which <= DigitalOut.A15)
            {
                Int32 val = (Int32)GetComObjectValue<UInt32>(ComObjectType.DIGITALOUTFUNCTIONS4);
                //First remove the old value
                val &= ~(0xFF << (((Int32)Which - 12) * 8));
                if (Value)
                {
                    //set our bit
                    val += 12 << (((Int32)Which - 12) * 8);
                }
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS4, (UInt32)val);
            }
            else if (Which <= DigitalOut.A19)
            {
                Int32 val = (Int32)GetComObjectValue<UInt32>(ComObjectType.DIGITALOUTFUNCTIONS5);
                //First remove the old value
                val &= ~(0xFF << (((Int32)Which - 16) * 8));
                if (Value)
                {
                    //set our bit
                    val += 12 << (((Int32)Which - 16) * 8);
                }
                ret = WriteComObject(ComObjectType.DIGITALOUTFUNCTIONS5, (UInt32)val);
            }

            // Values beyond A19 fall through every branch and return OK without writing anything.
            return ret;
        }
        public async Task<LogErrorCodes> SetAnalogOutputAsync(AnalogOut Which,  Double Voltage)
        {
            return await  TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetAnalogOutput(Which, Voltage);
            }).ConfigureAwait(false);
        }
        public LogErrorCodes SetAnalogOutput(AnalogOut Which,  Double Voltage)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            // Clamps the request to the -10..10 V range, so 12.5 becomes 10.
            Voltage = Math.Min(10, Math.Max(-10, Voltage));
            if (Which == AnalogOut.Amon0)
            {
                // Function 9 is written before the voltage so the output uses the fixed voltage.
                // Only the result of the voltage write is returned.
                WriteComObject(ComObjectType.FUNCTIONAOUT0, (UInt32)9);
                ret = WriteComObject(ComObjectType.FIXEDVOLTAGEAOUT0, Voltage);
            }
            else if (Which == AnalogOut.Amon1)
            {
                WriteComObject(ComObjectType.FUNCTIONAOUT1, (UInt32)9);
                ret = WriteComObject(ComObjectType.FIXEDVOLTAGEAOUT1, Voltage);
            }
            // Any AnalogOut other than Amon0/Amon1 returns OK without writing.
            return ret;
        }
        #endregion IO


        #region Telegramm Definition

        /// <summary>
        /// helper method, inbetween Telegram and Controller
        /// </summary>
        private Boolean ReadTelegramData()
        {
            //Output will be send to listeners
            String send = "";
            //Input will be send to listeners
            String read = "";

            //First we read from the controller
            Int32 errors = Connection.GetTelegramData(ref send, ref read);

            //Next we haven real data , we transfer into the internal structure that event listeners can understand
            if (!String.IsNullOrWhiteSpace(send) || !String.IsNullOrWhiteSpace(read))
            {
                // The event is only raised when at least one direction has data. A blank direction
                // is passed on as an empty TelegramStructure so listeners never receive null.
                TelegramPackage tgp = new TelegramPackage();

                if (!String.IsNullOrWhiteSpace(send))
                {
                    ProfiBusTelegramType type = ProfiBusTelegramType.Receive0;
                    // Only E1-E3 are recognised explicitly. Any other prefix is parsed as
                    // Receive0, and the read string is handled the same way with F1-F3.
                    if (send.StartsWith("E1")) type = ProfiBusTelegramType.Receive1;
                    else if (send.StartsWith("E2")) type = ProfiBusTelegramType.Receive2;
                    else if (send.StartsWith("E3")) type = ProfiBusTelegramType.Receive3;
                    tgp.TelegramFromSPS = ConvertToTelegramStructure(type, send);
                    LogEvent("TG Read: " + send, (Int32)LogErrorCodes.OK, false, Logger.LogType.Debug);
                }
                else tgp.TelegramFromSPS = new TelegramStructure();

                if (!String.IsNullOrWhiteSpace(read))
                {
                    ProfiBusTelegramType type = ProfiBusTelegramType.Send0;
                    if (read.StartsWith("F1")) type = ProfiBusTelegramType.Send1;
                    else if (read.StartsWith("F2")) type = ProfiBusTelegramType.Send2;
                    else if (read.StartsWith("F3")) type = ProfiBusTelegramType.Send3;
                    tgp.TelegramFromController = ConvertToTelegramStructure(type, read);
                    LogEvent("TG Send: " + read, (Int32)LogErrorCodes.OK, false, Logger.LogType.Debug);
                }
                else tgp.TelegramFromController = new TelegramStructure();

                if(TelegramDataSend != null)
                    TelegramDataSend(this, tgp);
            }

            // A return value of exactly 1 from GetTelegramData counts as success. Any other value
            // is a failure.
            if (errors == 1)
            {
                return true;
            }
            else
            {
                // Over non-serial connections the telegram subscription is dropped with warning 52
                // so the read is not retried. A serial failure just returns false and stays
                // subscribed.
                if (ConnectInfo.ConnectMethod != ComDeviceType.RS232)
                {
                    UnsubscribeFromTelegram();
                    LogEvent("Telegram Data can only be read with a serial connection.", (Int32)LogErrorCodes.TelegramNoSerialDevice, true, Logger.LogType.Warn);
                }
                return false;
            }
        }
        /// <summary>
        /// helper method
        /// </summary>
        private TelegramStructure ConvertToTelegramStructure(ProfiBusTelegramType type, String Data)
        {
            TelegramStructure ret;
            // When a layout is not cached yet, it is read from the controller, which also stores
            // it in the cache. Later calls reuse and overwrite the values of that same instance.
            if (!CachedTelegramStructure.ContainsKey(type))
                ret = GetTelegramStructure(type);
            else
                ret = CachedTelegramStructure[type];
            // A layout that could not be read is passed on empty, so listeners never receive null.
            if (ret == null) return new TelegramStructure() { TelegramType = type, DataString = Data };
            ret.DataString = Data;
            // Skips the two-character telegram prefix such as "E1" or "F2" that ReadTelegramData
            // uses to pick the type.
            Int32 Offset = 2;
            try
            {
                // Slots are parsed in slot order from a running character offset. Each byte of a
                // slot takes two hex characters. For example, with a two-character prefix, a
                // 2-byte slot reads characters 2-5 and the next slot starts at 6.
                foreach (TelegramDataSlot TDS in ret.Structure.Values.OrderBy(x => x.Slot))
                {
                    // The first unused slot ends the layout. Slots after it are neither parsed nor
                    // advance the offset.
                    if (TDS.PNU == ProfiBusPNU.NULL)
                        break;
                    if (TDS.DataType == typeof(Byte))
                    {
                        TDS.Value = Byte.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(UInt16))
                    {
                        TDS.Value = UInt16.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(UInt32))
                    {
                        TDS.Value = UInt32.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(UInt64))
                    {
                        TDS.Value = UInt64.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(sbyte))
                    {
                        TDS.Value = sbyte.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(Int16))
                    {
                        TDS.Value = Int16.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(Int32))
                    {
                        TDS.Value = Int32.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    else if (TDS.DataType == typeof(Int64))
                    {
                        TDS.Value = Int64.Parse(Data.Substring(Offset, (Int32)(TDS.Length * 2)), NumberStyles.HexNumber);
                    }
                    Offset += (Int32)(TDS.Length * 2);
                }
            }
            catch (Exception)
            {
                // Slots from the one that failed onward are cleared, so no value of the previous
                // telegram is passed on as current data.
                foreach (TelegramDataSlot TDS in ret.Structure.Values.Where(x => 2 + x.Offset * 2 >= Offset)) TDS.Value = null;
            }
            return ret;
        }

        /// <summary>
        /// Writes into the controller
        /// </summary>
        /// <param name="TelegramIndex"></param>
        /// <param name="DataIndex"></param>
        /// <param name="PNU"></param>
        /// <param name="SubIndex"></param>
        /// <returns></returns>
        public async Task<LogErrorCodes> EditTelegramStructureAsync(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, Int32 SubIndex)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return EditTelegramStructure(TelegramIndex, DataIndex, PNU, SubIndex);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes into the controller
        /// </summary>
        /// <param name="TelegramIndex"></param>
        /// <param name="DataIndex"></param>
        /// <param name="PNU"></param>
        /// <param name="SubIndex"></param>
        /// <returns></returns>
        public LogErrorCodes EditTelegramStructure(ProfiBusTelegramType TelegramIndex, ProfiBusDataSlot DataIndex, ProfiBusPNU PNU, Int32 SubIndex)
        {
            // The receive/send telegram pointer is shared controller state that decides which
            // telegram the slot registers address, so selecting a telegram and writing its slot
            // must happen under this lock. Otherwise a concurrent read or edit could move the
            // pointer in between.
            lock (PointerAccessLocker)
            {
                LogErrorCodes ret = LogErrorCodes.OK;

                // Packs the PNU into bits 16-31 and the subindex into bits 8-15, leaving the low
                // byte zero. For example PNU 0x1234 with subindex 2 gives 0x12340200.
                // GetTelegramStructure unpacks the same layout.
                Int32 Value = ((Int32)PNU << 16) + (SubIndex << 8);
                switch (TelegramIndex)
                {
                    case ProfiBusTelegramType.Receive0:
                    case ProfiBusTelegramType.Receive1:
                    case ProfiBusTelegramType.Receive2:
                    case ProfiBusTelegramType.Receive3:
                        {
                            // The telegram must be selected before the slot is written, because
                            // the slot register addresses whichever telegram the pointer currently
                            // selects.
                            ret = WriteComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, (UInt32)TelegramIndex);
                            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.PROFINETRECEIVEPNUPOINTERBASE + (Int32)DataIndex, Value));
                        }
                        break;
                    case ProfiBusTelegramType.Send0:
                    case ProfiBusTelegramType.Send1:
                    case ProfiBusTelegramType.Send2:
                    case ProfiBusTelegramType.Send3:
                        {
                            // Send telegrams are numbered from 0 on the controller, so the enum
                            // value has 4 subtracted. Send0 maps to pointer 0, Send1 to 1, and so
                            // on.
                            ret = WriteComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, (UInt32)TelegramIndex - 4);
                            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.PROFINETSENDPNUPOINTERBASE + (Int32)DataIndex, Value));
                        }
                        break;
                }

                // Re-reads the layout from the controller even if a write failed. This raises the
                // event with what the device now holds and also refreshes CachedTelegramStructure.
                // Monitor locks are reentrant, so the nested lock in GetTelegramStructure does not
                // block.
                if(TelegramStructureChanged != null)
                    TelegramStructureChanged(this, GetTelegramStructure(TelegramIndex));

                return ret;
            }
        }

        /// <summary>
        /// Reads the data from controller
        /// </summary>
        /// <param name="TelegramIndex"></param>
        /// <returns></returns>
        public async Task<TelegramStructure> GetTelegramStructureAsync(ProfiBusTelegramType TelegramIndex)
        {
            return await TaskConverter.ToTaskAsync<TelegramStructure>(() =>
            {
                return GetTelegramStructure(TelegramIndex);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Reads the data from controller
        /// </summary>
        /// <param name="TelegramIndex"></param>
        /// <returns></returns>
        public TelegramStructure GetTelegramStructure(ProfiBusTelegramType TelegramIndex)
        {
            lock (PointerAccessLocker)
            {
                TelegramStructure Ret = new TelegramStructure();
                Ret.TelegramType = TelegramIndex;
                switch (TelegramIndex)
                {
                    case ProfiBusTelegramType.Receive0:
                    case ProfiBusTelegramType.Receive1:
                    case ProfiBusTelegramType.Receive2:
                    case ProfiBusTelegramType.Receive3:
                        {
                            // A failed pointer selection returns null and leaves the cache
                            // unchanged.
                            if (WriteComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, (UInt32)TelegramIndex) != LogErrorCodes.OK)
                                return null;
                            UInt32 Index = 0;
                            // Ten slots (Slot0 to Slot9) are read per telegram, so
                            // every telegram gets that many entries, unused ones included.
                            for (Int32 i = 0; i < 10; i++)
                            {
                                Int32 Value = GetComObjectValue<Int32>(ComObjectType.PROFINETRECEIVEPNUPOINTERBASE + i);
                                Int32 PNU = (Int32)(Value & 0xFFFF0000) >> 16;
                                Int32 Sub = (Int32)((Value & 0x0000FF00) >> 8);

                                // Writing the packed PNU/subindex back selects that entry, so the
                                // following length read returns its size in bytes.
                                WriteComObject(ComObjectType.PROFINETRECEIVEPNUPOINTER, (UInt32)Value);
                                UInt32 Length = GetComObjectValue<UInt32>(ComObjectType.PROFINETRECEIVEPNULENGTH);
                                // GetTelegramPNUDescription uses First, so a PNU/subindex pair
                                // missing from PNUList throws InvalidOperationException here.
                                System.Type Type = GetTelegramPNUDescription((ProfiBusPNU)PNU, Sub).Type;
                                Ret.Structure.Add((ProfiBusDataSlot)i, new TelegramDataSlot() { Slot = (ProfiBusDataSlot)i, PNU = (ProfiBusPNU)PNU, SubIndex = Sub, DataType = Type, Name = GetTelegramPNUName((ProfiBusPNU)PNU, Sub), Length = Length, Offset = Index });
                                // Offsets accumulate from the slot lengths. For example, lengths
                                // 2, 4 and 1 give offsets 0, 2 and 6.
                                Index += Length;
                            }
                        }
                        break;
                    case ProfiBusTelegramType.Send0:
                    case ProfiBusTelegramType.Send1:
                    case ProfiBusTelegramType.Send2:
                    case ProfiBusTelegramType.Send3:
                        {
                            if (WriteComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, (UInt32)TelegramIndex - 4) != LogErrorCodes.OK)
                                return null;
                            UInt32 Index = 0;
                            for (Int32 i = 0; i < 10; i++)
                            {
                                Int32 Value = GetComObjectValue<Int32>(ComObjectType.PROFINETSENDPNUPOINTERBASE + i);
                                Int32 PNU = (Int32)(Value & 0xFFFF0000) >> 16;
                                Int32 Sub = (Int32)((Value & 0x0000FF00) >> 8);
                                WriteComObject(ComObjectType.PROFINETSENDPNUPOINTER, (UInt32)Value);
                                UInt32 Length = GetComObjectValue<UInt32>(ComObjectType.PROFINETSENDPNULENGTH);
                                System.Type Type = GetTelegramPNUDescription((ProfiBusPNU)PNU, Sub).Type;
                                Ret.Structure.Add((ProfiBusDataSlot)i, new TelegramDataSlot() { Slot = (ProfiBusDataSlot)i, PNU = (ProfiBusPNU)PNU, SubIndex = Sub, DataType = Type, Name = GetTelegramPNUName((ProfiBusPNU)PNU, Sub), Length = Length, Offset = Index });
                                Index += Length;
                            }
                        }
                        break;
                }
                // The cache always holds the last layout read, including the one fetched after an
                // edit.
                CachedTelegramStructure[TelegramIndex] = Ret;
                return Ret;
            }
        }

        /// <summary>
        /// helper method
        /// </summary>
        public String GetTelegramPNUName(ProfiBusPNU PNU, Int32 SubIndex)
        {
            // Unlike GetTelegramPNUDescription, an unknown pair yields an empty name instead of an
            // exception.
            PNUDescription Desc = PNUList.Values.FirstOrDefault(x => x.PNU == PNU && x.SubIndex == SubIndex);
            if (Desc == null) return "";
            else return Desc.DisplayName;
        }
        /// <summary>
        /// Get the full description of a pnu and subindex
        /// </summary>
        public PNUDescription GetTelegramPNUDescription(ProfiBusPNU PNU, Int32 SubIndex)
        {
            return PNUList.Values.First(x => x.PNU == PNU && x.SubIndex == SubIndex);
        }

        public List<PNUDescription> GetPossiblePNUs()
        {
            return PNUList.Values.ToList();
        }

        #endregion  // Telegramm Definition

        #region Automation

        /// <summary>
        /// Tries to set the whole setup to comply to these parts, will overwrite automatically
        /// detected ids on other components! (Motor, Temp, LimitSwitch)
        /// </summary>
        /// <param name="SuppressReset">If true the controller will asked to reset</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetBasicComponentSetupAsync(Int32 GearboxProductNumber, Int32 LinearUnitProductNumber, Int32 MotorProductNumber, Int32 TempSensorProductNumber, Int32 LimitSwitchProductNumber, Boolean OverWriteBusSettings = false, Boolean SuppressReset = false, Boolean ConvertPositions = true)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetBasicComponentSetup(GearboxProductNumber, LinearUnitProductNumber, MotorProductNumber, TempSensorProductNumber, LimitSwitchProductNumber, OverWriteBusSettings, SuppressReset, ConvertPositions);
            }).ConfigureAwait(false);

        }
        /// <summary>
        /// Tries to set the whole setup to comply to these parts, will overwrite automatically
        /// detected ids on other components! (Motor, Temp, LimitSwitch)
        /// </summary>
        /// <param name="SuppressReset">If true the controller will asked to reset</param>
        /// <returns></returns>
        public LogErrorCodes SetBasicComponentSetup(Int32 GearboxProductNumber, Int32 LinearUnitProductNumber, Int32 MotorProductNumber, Int32 TempSensorProductNumber, Int32 LimitSwitchProductNumber, Boolean OverWriteBusSettings = false, Boolean SuppressReset = false, Boolean ConvertPositions = true)
        {
            try
            {
                // The result reports invalidated positions. A failing component step ends the
                // setup before anything is saved and, like an exception, turns it into
                // NoWrite_UnknownError.
                LogErrorCodes ret = LogErrorCodes.OK;
                //Make a backup of positions, if total feed constant changes, also a backup, unless we should case corrupt them, we write them back later if required
                //Only when the LMU is/could change we need to respect total feed constant earlier
                //MOTORID changes is very unlikely, so we ignore.
                if (GearboxProductNumber != CurrentGearbox.ProductNumber ||
                    LinearUnitProductNumber != CurrentILMU.ProductNumber)
                {
                    BackupPositionsBeforeTotalFeedConstantChanges();
                    if (!ConvertPositions)
                        ret = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }


                // The sub-steps get ConvertPositions = false so positions are written back only
                // once, at the end, against the final feed constant. The motor step suppresses its
                // own save and reset, which happen once in ApplySafetyModule.
                if (SetNewGearbox(GearboxProductNumber, false, false) == LogErrorCodes.NoWrite_UnknownError) return LogErrorCodes.NoWrite_UnknownError;
                if (SetNewLinearMotionUnit(LinearUnitProductNumber, false, false) == LogErrorCodes.NoWrite_UnknownError) return LogErrorCodes.NoWrite_UnknownError;
                if (SetNewMotor(MotorProductNumber, true) == LogErrorCodes.NoWrite_UnknownError) return LogErrorCodes.NoWrite_UnknownError;

                if (SetNewLimitSwitch(LimitSwitchProductNumber) == LogErrorCodes.NoWrite_UnknownError) return LogErrorCodes.NoWrite_UnknownError;

                WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, "item-device");
                
                SetDefaultBrakeValues();

                SetDefaultSchleppfehlerValues();
                SetDefaultErrorManagementValues();
                SetDefaultTippSpeed();

                if (OverWriteBusSettings)
                {
                    SetDefaultCANFactorGroup();
                    SetDefaultProfiBusFactorGroup();
                }

                DisableBusSystemsAfterReset = true;

                ForceAngleEncoderLoadAndSaveMasks();
                ForceNoPositioningWithoutReference();
                ForceTranslationalMode();

                // Saves and resets (unless suppressed) only after all component, default and
                // forced settings are written, so they are all persisted together.
                ApplySafetyModule(SuppressReset);

                ClearWarningsAndErrors();

                //Writes back the positions, correct for total feed constant
                if(ConvertPositions)
                    WritePositionBackupIntoController();


                return ret;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }
        /// <summary>
        /// Actually only Switches out the Linear Unit, the tempsensor is NOT changed, 
        /// it is done automatically by the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public async Task<LogErrorCodes> SetNewLinearMotionUnitAsync(Int32 LinearUnitProductNumber, Boolean OverWriteBusSettings = false, Boolean ConvertPositions = true)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetNewLinearMotionUnit(LinearUnitProductNumber, OverWriteBusSettings, ConvertPositions);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Actually only Switches out the Linear Unit, the tempsensor is NOT changed, 
        /// it is done automatically by the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public LogErrorCodes SetNewLinearMotionUnit(Int32 LinearUnitProductNumber, Boolean OverWriteBusSettings = false, Boolean ConvertPositions = true)
        {

            try
            {
                LogErrorCodes ret = LogErrorCodes.OK;
                //Make a backup of positions, if total feed constant changes, also a backup, unless we should case corrupt them, we write them back later if required
                if (LinearUnitProductNumber != CurrentILMU.ProductNumber)
                {//Incorporates MotorID detection
                    // The backup must be taken before WriteLinearMotionUnit changes the total feed
                    // constant.
                    BackupPositionsBeforeTotalFeedConstantChanges();
                    if (!ConvertPositions)
                        ret = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }

                LinearUnitData control = GetLinearUnitData(LinearUnitProductNumber);
                if (control != null)
                {
                    WriteLinearMotionUnit(control);
                    WriteDrehzahlGrenze(true);
                    WriteMotorMaxCurrent();

                    UpdateCurrentLMUObject();

                    if (OverWriteBusSettings)
                    {
                        SetDefaultCANFactorGroup();
                        SetDefaultProfiBusFactorGroup();
                    }
                }
                else
                {
                    // An unknown product number notifies listeners with null and throws. The catch
                    // turns this into NoWrite_UnknownError, after the position backup has already
                    // been taken.
                    if (LMUChanged != null)
                        LMUChanged(this, null);
                    throw new Exception("Linear Unit not found, Product ID: " + LinearUnitProductNumber);
                }

                //Writes back the positions, correct for total feed constant
                if (ConvertPositions)
                    WritePositionBackupIntoController();

                // Brakes are reset by LMU change, so set a default value:
                SetDefaultBrakeValues();

                return ret;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }
        /// <summary>
        /// Actually only Switches out the Motor, the linearunit is NOT changed, 
        /// it is done automatically by the detection of the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public async Task<LogErrorCodes> SetNewMotorAsync(Int32 MotorProductNumber, Boolean SuppressReset = false)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetNewMotor(MotorProductNumber, SuppressReset);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Actually only Switches out the Motor, the linearunit is NOT changed, 
        /// it is done automatically by the detection of the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public LogErrorCodes SetNewMotor(Int32 MotorProductNumber, Boolean SuppressReset = false)
        {
            try
            {
                MotorData control = GetMotorData(MotorProductNumber);
                if (control != null)
                {
                    // The temperature sensor named by the motor data is written before the motor
                    // itself. A missing sensor aborts the change before any motor data is written.
                    TempSensorData t_control = GetTempSensorData(control.SensorName);
                    if (t_control != null)
                    {
                        WriteTempSensor(t_control);
                        UpdateCurrentTempSensorObject();
                    }
                    else
                    {
                        if (TempSensorChanged != null)
                            TempSensorChanged(this, null);
                        throw new Exception("TempSensor not found, Product Name: " + control.SensorName);
                    }

                    Boolean re = WriteMotorData(control);
                    WriteDrehzahlGrenze(true);
                    WriteMotorMaxCurrent();

                    UpdateCurrentMotorObject();

                    // Save and reset only happen when WriteMotorData returned true and no reset is
                    // suppressed. SaveData precedes DeviceReset so the new values survive the
                    // reset.
                    if (re && !SuppressReset)
                    {
                        SendDeviceCommandToController(IlmuCmd.SaveData);
                        SendDeviceCommandToController(IlmuCmd.DeviceReset);
                    }
                }
                else
                {
                    if (MotorChanged != null)
                        MotorChanged(this, null);
                    throw new Exception("Motor not found, Product ID: " + MotorProductNumber);
                }

                return LogErrorCodes.OK;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }
        /// <summary>
        /// Actually only Switches out the Gearbox, the linearunit is NOT changed, 
        /// it is done automatically by the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public async Task<LogErrorCodes> SetNewGearboxAsync(Int32 GearboxProductNumber, Boolean OverWriteBusSettings = false, Boolean ConvertPositions = true)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetNewGearbox(GearboxProductNumber, OverWriteBusSettings, ConvertPositions);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Actually only Switches out the Gearbox, the linearunit is NOT changed, 
        /// it is done automatically by the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public LogErrorCodes SetNewGearbox(Int32 GearboxProductNumber, Boolean OverWriteBusSettings = false, Boolean ConvertPositions = true)
        {

            try
            {
                LogErrorCodes ret = LogErrorCodes.OK;
                //Make a backup of positions, if total feed constant changes, also a backup, unless we should case corrupt them, we write them back later if required
                if (GearboxProductNumber != CurrentGearbox.ProductNumber)
                {
                    // Taken before WriteGearboxUnit so the stored positions still match the old
                    // feed constant.
                    BackupPositionsBeforeTotalFeedConstantChanges();
                    if (!ConvertPositions)
                        ret = LogErrorCodes.TotalFeedConstantInvalidatedPositions;
                }

                GearboxUnitData control = GetGearboxUnitData(GearboxProductNumber);
                if (control != null)
                {
                    WriteGearboxUnit(control);
                    WriteDrehzahlGrenze(true);
                    WriteMotorMaxCurrent();

                    UpdateCurrentGearboxObject();

                    if (OverWriteBusSettings)
                    {
                        SetDefaultCANFactorGroup();
                        SetDefaultProfiBusFactorGroup();
                    }
                }
                else
                {
                    if (GearboxChanged != null)
                        GearboxChanged(this, null);
                    throw new Exception("Gearbox not found, Product ID: " + GearboxProductNumber);
                }
                // Brakes are reset by LMU change, so set a default value:
                SetDefaultBrakeValues();

                //Writes back the positions, correct for total feed constant
                if (ConvertPositions)
                    WritePositionBackupIntoController();

                return ret;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }
        /// <summary>
        /// Actually only Switches out the LimitSwitch, the linearunit is NOT changed, 
        /// it is done automatically by the detection of the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public async Task<LogErrorCodes> SetNewLimitSwitchAsync(Int32 LimitSwitchProductNumber)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return SetNewLimitSwitch(LimitSwitchProductNumber);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Actually only Switches out the LimitSwitch, the linearunit is NOT changed, 
        /// it is done automatically by the detection of the ProductNumber.
        /// The System will then wait for the user to do a manual reset, since the chain is not complete;
        /// </summary>
        public LogErrorCodes SetNewLimitSwitch(Int32 LimitSwitchProductNumber)
        {
            try
            {
                LimitSwitchData control = GetLimitSwitchData(LimitSwitchProductNumber);
                if (control != null)
                {
                    // Limit switch changes do not touch the feed constant, so no position backup
                    // is needed.
                    WriteLimitSwitch(control);
                    UpdateCurrentLimitSwitchObject();
                }
                else
                {
                    if (LimitSwitchChanged != null)
                        LimitSwitchChanged(this, null);
                    throw new Exception("Limit Switch not found, Product ID: " + LimitSwitchProductNumber);
                }

                return LogErrorCodes.OK;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }

        /// <summary>
        /// Goes live with the current settings
        /// </summary>
        public async Task<LogErrorCodes> ApplySafetyModuleAsync(Boolean SuppressReset = false)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return ApplySafetyModule(SuppressReset);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Goes live with the current settings
        /// </summary>
        public LogErrorCodes ApplySafetyModule(Boolean SuppressReset = false)
        {
            try
            {
                // Writing 1 to FSMCONTROL comes first, so the save that follows persists the
                // applied module settings.
                WriteComObject(ComObjectType.FSMCONTROL, 1);
                if (!SuppressReset)
                {
                    // SaveData must come before DeviceReset, otherwise the reset discards unsaved
                    // values.
                    SendDeviceCommandToController(IlmuCmd.SaveData);
                    SendDeviceCommandToController(IlmuCmd.DeviceReset);
                }

                return LogErrorCodes.OK;
            }
            catch
            {
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }

        /// <summary>
        /// Copies the motor parameters to the encoders and sets truning direction default
        /// </summary>
        public async Task<LogErrorCodes> PrepareMotorParameterToAngleEncoderAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return PrepareMotorParameterToAngleEncoder();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Copies the motor parameters to the encoders and sets truning direction default
        /// </summary>
        public LogErrorCodes PrepareMotorParameterToAngleEncoder()
        {
            LogErrorCodes ret = LogErrorCodes.OK;

            // All monitored objects are polled every 250 ms without history so listeners can watch
            // the encoder setup while it runs.
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.RESOLVER_ENCODERSTATUS, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.MOTOR_INFO_1, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.MOTOR_INFO_2, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.MOTOR_INFO_3, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.OFFSETMOTORPOSH, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.MOTORMAXCURRENT, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.MOTORNOMINALCURRENT, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.CURRENTGAIN, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.CURRENTTIME, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.RESOLVER_NUMERATOR_X2B, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.RESOLVER_DENOMINATOR_X2B, IntervalInMS = 250, SendHistory = false });

            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.MOTOR_PHASEORDER, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.POLEPAIRS, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.RESOLVEROFFSET, IntervalInMS = 250, SendHistory = false });
            Subscribe(new SubscriptionRequest() { ComObject = ComObjectType.CONFIGWORD225, IntervalInMS = 250, SendHistory = false });


            LogEvent("Activating X2B interface", (Int32)LogErrorCodes.OK, true, Logger.LogType.Success);

            // A feed constant of 1 keeps the positions in raw units while the encoder interface is
            // set up.
            TotalFeedConstant = 1;

            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_ENABLING, 6));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_SETUP, 0x01000091));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 2));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 2));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_RESOLUTION, 16));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2B, 1));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2B, 1));

            // Product numbers of 0 detach limit switch and linear unit, and the safety distance is
            // set to 0 along with them.
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.PRODNOLIMITSWITCH, 0));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.PRODNOLINEARUNIT, 0));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.SECURITYDISTANCE, 0));

            UInt32 originalCW225 = GetComObjectValue<UInt32>(ComObjectType.CONFIGWORD225);
            // Clears only bit 8 of config word 225 and keeps every other bit. For example,
            // 0x00000135 becomes 0x00000035.
            UInt32 cw225 = originalCW225 & ((~((UInt32)(1 << 8))) & 0xFFFFFFFF);
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CONFIGWORD225, cw225));

            LogEvent("Saving setup to controller and resetting", (Int32)LogErrorCodes.OK, true, Logger.LogType.Success);
            // Saves and resets here so the encoder settings are active before the parameter masks
            // are checked.
            ExecuteAndMergeError(ref ret, ApplySafetyModule());

            UInt32 loadmask = GetComObjectValue<UInt32>(ComObjectType.MOTOR_PARAMETER_LOAD_MASK);
            // The load mask is only rewritten when it is not already all ones, which avoids
            // needless writes.
            if (loadmask != 0xffffffff)
            {
                LogEvent("Setting parameter load mask", (Int32)LogErrorCodes.OK, true, Logger.LogType.Success);
                ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.MOTOR_PARAMETER_LOAD_MASK, 0xffffffff));
            }
            UInt32 savemask = GetComObjectValue<UInt32>(ComObjectType.MOTOR_PARAMETER_SAVE_MASK);
            if (savemask != 0x0f)
            {
                LogEvent("Setting parameter save mask", (Int32)LogErrorCodes.OK, true, Logger.LogType.Success);
                // The result of this write is not merged into the returned code.
                WriteComObject(ComObjectType.MOTOR_PARAMETER_SAVE_MASK, 0x0f);
            }

            // Only the PC may enable the controller from here on.
            ExecuteAndMergeError(ref ret, SetClearanceSelector(ReglerFreigabeSelector.OnlyPC));

            // Software end switches are widened to +/-100000 so they do not restrict the first
            // motor movements.
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, (Double)100000));
            ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, (Double)(-100000)));

            LogEvent("READY", (Int32)LogErrorCodes.OK, true, Logger.LogType.Success);
            //Clear the errors that we have created by using the first test on the motor
            ExecuteAndMergeError(ref ret, ClearWarningsAndErrors());
            return ret;
        }
        /// <summary>
        /// Writes this configuration as default parameters into the controller
        /// </summary>
        public async Task<LogErrorCodes> WriteMotorParametersToAngleEncoderAsync(Int32 ProductNumber)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() =>
            {
                return WriteMotorParametersToAngleEncoder(ProductNumber);
            }).ConfigureAwait(false);
        }

        #endregion Automation
    }
}
