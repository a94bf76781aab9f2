/*
 * Imports a parsed project file into the connected controller. It also finds devices over UDP and
 * serial ports, reads each device's identity, and reads and writes single motion positions through
 * the position pointer object. PositionData is the per-position cache, guarded by
 * PointerAccessLocker. Each position access first writes POSITIONPOINTER and then reads or writes
 * that position's objects inside the lock, so no other thread can move the pointer in between.
 * Device discovery reuses the single Connection object one port at a time, and marks ComStatus as
 * CONNECTED only while identification values are read. Writing a com object first adjusts the
 * value, then bounds-checks and stores it, and only then sends it or handles it locally.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using item.Logger;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Applies the file in stages chosen by the three flags, with updating paused for the whole
        /// import. Errors on a single com object are logged and skipped. Any other exception stops
        /// the import and turns the result into NoWrite_UnknownError instead of OK.
        /// </summary>
        private LogErrorCodes ProcessIMDv2Data(IMDFile_V2 Data, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
        {
            LogErrorCodes ret = LogErrorCodes.OK;
            PauseUpdating();
            try
            {
                // A product-info import starts with a factory-values reset and ends with a device
                // reset after SaveData. A settings-only or positions-only import does neither.
                if (ProductInfo) SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset);
                // A blank or whitespace project name falls back to a fixed default. A blank
                // comment becomes the empty string.
                if (!string.IsNullOrWhiteSpace(Data.Project.name)) ProjectName = Data.Project.name;
                else ProjectName = "MotionSoft Project";

                if (!string.IsNullOrWhiteSpace(Data.Project.comment)) ProjectComment = Data.Project.comment;
                else ProjectComment = "";

                if (ProductInfo)
                {
                    // Passes the five product numbers from the file's shared application
                    // parameters, with the three boolean options all enabled.
                    SetBasicComponentSetup(
                        Data.Shared.ApplicationParameters.ProductNumber_Gearbox,
                        Data.Shared.ApplicationParameters.ProductNumber_LinearUnit,
                        Data.Shared.ApplicationParameters.ProductNumber_Motor,
                        Data.Shared.ApplicationParameters.ProductNumber_TempSensor,
                        Data.Shared.ApplicationParameters.ProductNumber_LimitSwitch,
                        true, true, true);
                }
                if (ControllerSettings)
                {
                    ComObject obj = null;
                    // Skips IDs that Get does not know (it returns null), array objects, objects
                    // flagged as not saved to the file, and objects at index 0. Only the remaining
                    // scalar objects are written.
                    foreach (ComObjectInfo cObj in Data.iMS.ComObjects)
                    {
                        obj = Get((ComObjectType) cObj.ID);
                        if (obj == null) continue;
                        if (obj.HasFlag(ComStatusFlags.ISARRAY) || obj.HasFlag(ComStatusFlags.NOTSAVEDTOIMS)) continue;
                        if (obj.Index == 0) continue;
                        // Any ID numerically between ILMUNAME1 and ILMUNAME3 inclusive is handled
                        // here. Only ILMUNAME1 triggers WriteILMUIdentification with its value, so
                        // the other name entries are dropped.
                        if (cObj.ID >= (int) ComObjectType.ILMUNAME1 && cObj.ID <= (int) ComObjectType.ILMUNAME3)
                        {
                            if (cObj.ID == (int) ComObjectType.ILMUNAME1)
                            {
                                WriteILMUIdentification(cObj.Value);
                            }
                        }
                        else
                        {
                            try
                            {
                                ComObject obj2Set = Get((ComObjectType)cObj.ID);
                                // The text value is parsed to the object's OutVariableType;
                                // unknown types are passed on as the raw string. Doubles use the
                                // invariant culture, so "1.5" parses the same on any machine
                                // locale. A parse or write exception is logged as
                                // IMD_IMS_Read_BadFormat and the loop moves on.
                                if (obj2Set.OutVariableType == typeof(int)) WriteComObject((ComObjectType)cObj.ID, int.Parse(cObj.Value));
                                else if (obj2Set.OutVariableType == typeof(uint)) WriteComObject((ComObjectType)cObj.ID, uint.Parse(cObj.Value));
                                else if (obj2Set.OutVariableType == typeof(double)) WriteComObject((ComObjectType)cObj.ID, double.Parse(cObj.Value, System.Globalization.CultureInfo.InvariantCulture));
                                else WriteComObject((ComObjectType)cObj.ID, cObj.Value);
                            }
                            catch (Exception ex)
                            {
                                LogEvent("Exception while reading file on ComObject: " + cObj.Name + " with value: " + cObj.Value, (int)LogErrorCodes.IMD_IMS_Read_BadFormat, true, LogType.Warn, ex);
                                continue;
                            }
                        }
                    }
                    // Array elements are written through the overload that takes the index object
                    // ID, the element index and the element object ID. Each value is parsed the
                    // same way as the scalars above.
                    foreach (ComObjectArrayInfo cObj in Data.iMS.ComObjectArrays)
                    {
                        try
                        {
                            ComObject obj2Set = Get((ComObjectType)cObj.ID);
                            if (obj2Set.OutVariableType == typeof(int)) WriteComObject((ComObjectType)cObj.IndexID, cObj.Index, (ComObjectType)cObj.ID, int.Parse(cObj.Value));
                            else if (obj2Set.OutVariableType == typeof(uint)) WriteComObject((ComObjectType)cObj.IndexID, cObj.Index, (ComObjectType)cObj.ID, uint.Parse(cObj.Value));
                            else if (obj2Set.OutVariableType == typeof(double)) WriteComObject((ComObjectType)cObj.IndexID, cObj.Index, (ComObjectType)cObj.ID, double.Parse(cObj.Value, System.Globalization.CultureInfo.InvariantCulture));
                            else WriteComObject((ComObjectType)cObj.IndexID, cObj.Index, (ComObjectType)cObj.ID, cObj.Value);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Exception while reading file on ComObject: " + cObj.Name + " with value: " + cObj.Value, (int)LogErrorCodes.IMD_IMS_Read_BadFormat, true, LogType.Warn, ex);
                            continue;
                        }
                    }
                }
                if (Positions)
                {
                    // Each position is stored in the cache before it is written. The lock spans
                    // the whole loop, so pointer-based position access from other threads waits
                    // until every position is written.
                    lock (PointerAccessLocker)
                    {
                        foreach (PositionInfo pObj in Data.Shared.Positions)
                        {
                            PositionData[pObj.Index] = pObj;
                            WritePositionData(pObj.Index, pObj, false);
                        }
                    }
                }
                // CheckObjects runs after a product-info or settings import, but not after a
                // positions-only import.
                if (ProductInfo | ControllerSettings)
                {
                    CheckObjects();
                }
                ClearWarningsAndErrors();
                // SaveData is sent for every import that got this far, whatever the flags.
                SendDeviceCommandToController(IlmuCmd.SaveData);
                if (ProductInfo) SendDeviceCommandToController(IlmuCmd.DeviceReset);
            }
            catch (Exception ex)
            {
                LogEvent("Importing iMD/iMS file failed", (int)LogErrorCodes.NoWrite_UnknownError, true, LogType.Error, ex);
                ret = LogErrorCodes.NoWrite_UnknownError;
            }

            // Runs after both success and the caught failure, so updating is always resumed before
            // the result is returned.
            ResumeUpdating();
            return ret;
        }

        // dhcpServer Callbacks
        private void DHCPServer_OnOffer(DHCPMessageStruct RcvdDHCPMessage, string MacID)
        {

        }

        private void DHCPServer_OnRequest(DHCPMessageStruct RcvdDHCPMessage, string MacID)
        {

        }

        private void DHCPServer_OnDiscover(DHCPMessageStruct RcvdDHCPMessage, string MacID)
        {
        }

        /// <summary>
        /// Forwards DHCP server log messages to this instance's LogMessage subscribers, with this
        /// instance as the sender. Nothing happens when there are none.
        /// </summary>
        private void DHCPServer_OnLogMessage(object sender, LogMessageEventArgs e)
        {
            LogMessage?.Invoke(this, e);
        }

        /// <summary>
        /// Adds every verified UDP device to ret under "UDP" plus its serial, so a second device
        /// reporting the same serial overwrites the first. The whole sweep swallows exceptions, so
        /// a failure leaves ret with whatever was added.
        /// </summary>
        private void DetectILMUDevices_UDP(List<string> IP, List<int> Port, Dictionary<string, ConnectionInfo> ret)
        {
            try
            {
                RespondingUDPEndpoints.Clear();

                // The local UDP socket binds to port 60666. The listener task records every sender
                // that replies on it.
                PortChecker = new UdpClient(60666);
                UDPServerRunning = true;
                ComDeviceType rValue;
                Task PortCheckerListener = TaskConverter.ToTask(new Action(() =>
                {
                    PortChecker_OnDataReceived();
                }));

                Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes("BOOT?");
                foreach (string ip in IP)
                {
                    int lastDot = ip.LastIndexOf('.');
                    if (lastDot < 5) continue;
                    string baseIP = (ip.Substring(0, lastDot + 1));
                    for (int k = 1; k < 255; ++k)
                    {
                        try
                        {
                            foreach (int p in Port)
                            {
                                try
                                {
                                    PortChecker.Send(sendBytes, sendBytes.Length, baseIP + k.ToString(), p);
                                }
                                catch (Exception) { }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                // Replies are collected for one second. The flag is cleared before the socket is
                // closed, so when the pending receive fails on the closed socket the listener loop
                // ends instead of waiting again.
                System.Threading.Thread.Sleep(1000);
                UDPServerRunning = false;
                PortChecker.Close();
                PortCheckerListener.Wait(100);

                // Each responder is checked with a real UDP connect, and only those where Connect
                // returns UDP are queried. The finally block disconnects even when the loop
                // continues or the query throws.
                foreach (ConnectionURL cURL in RespondingUDPEndpoints)
                {
                    try
                    {
                        Connection.SetUDPIPAddress(cURL.IP, cURL.Port);
                        rValue = Connection.Connect(ComDeviceType.UDP);
                        if (rValue != ComDeviceType.UDP) continue;
                        ConnectionInfo foundDevice = new ConnectionInfo() { URL = cURL.ToString() };
                        GetConnectionInfo(ref foundDevice);
                        ret["UDP" + foundDevice.Serial] = foundDevice;
                    }
                    catch (Exception) { }
                    finally { Connection.Disconnect(); }
                }
            }
            catch { }
        }

        /// <summary>
        /// Probes only port names starting with "COM", connecting over RS232 one port at a time.
        /// Each device found is stored in ret under "SER" plus its serial, and the port is always
        /// disconnected afterwards.
        /// </summary>
        private void DetectILMUDevices_Serial(Dictionary<string, ConnectionInfo> ret)
        {
            ComDeviceType rValue;
            string[] ports = SerialPort.GetPortNames();
            foreach (string portName in ports)
            {
                if (!portName.StartsWith("COM")) continue;
                try
                {
                    Connection.SetComPort(portName);
                    rValue = Connection.Connect(ComDeviceType.RS232);
                    if (rValue == ComDeviceType.RS232)
                    {
                        ConnectionInfo foundDevice = new ConnectionInfo() { URL = "serial://" + portName };
                        GetConnectionInfo(ref foundDevice);
                        ret["SER" + foundDevice.Serial] = foundDevice;
                    }
                }
                catch (Exception) { }
                finally { Connection.Disconnect(); }
            }
        }

        /// <summary>
        /// Runs the same UDP sweep as DetectILMUDevices_UDP but stops at the first responder whose
        /// serial matches. It returns null when none matches or when the sweep throws.
        /// </summary>
        private ConnectionInfo FindILMUDevice_UDP(List<string> IP, List<int> Port, uint Serial)
        {
            ConnectionInfo ret = null;            
            try
            {
                RespondingUDPEndpoints.Clear();

                PortChecker = new UdpClient(60666);
                UDPServerRunning = true;
                ComDeviceType rValue;
                Task PortCheckerListener = TaskConverter.ToTask(new Action(() =>
                {
                    PortChecker_OnDataReceived();
                }));

                Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes("BOOT?");
                foreach (string ip in IP)
                {
                    int lastDot = ip.LastIndexOf('.');
                    if (lastDot < 5) continue;
                    string baseIP = (ip.Substring(0, lastDot + 1));
                    for (int k = 1; k < 255; ++k)
                    {
                        try
                        {
                            foreach (int p in Port)
                            {
                                try
                                {
                                    PortChecker.Send(sendBytes, sendBytes.Length, baseIP + k.ToString(), p);
                                }
                                catch (Exception) { }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                System.Threading.Thread.Sleep(1000);
                UDPServerRunning = false;
                PortChecker.Close();
                PortCheckerListener.Wait(100);

                foreach (ConnectionURL cURL in RespondingUDPEndpoints)
                {
                    try
                    {
                        Connection.SetUDPIPAddress(cURL.IP, cURL.Port);
                        rValue = Connection.Connect(ComDeviceType.UDP);
                        if (rValue != ComDeviceType.UDP) continue;
                        ConnectionInfo foundDevice = new ConnectionInfo() { URL = cURL.ToString() };
                        GetConnectionInfo(ref foundDevice);
                        // The serial is compared as decimal strings, since GetConnectionInfo also
                        // builds it with uint.ToString. Both continue and break still pass through
                        // the finally block, so the returned device is left disconnected.
                        if (foundDevice.Serial != Serial.ToString()) continue;
                        ret = foundDevice;
                        break;
                    }
                    catch (Exception) { }
                    finally { Connection.Disconnect(); }
                }
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Returns from inside the try block once the serial matches, and the finally block
        /// disconnects the port first. The method returns null when no COM port matches.
        /// </summary>
        private ConnectionInfo FindILMUDevice_Serial(uint Serial)
        {
            ComDeviceType rValue;
            string[] ports = SerialPort.GetPortNames();
            foreach (string portName in ports)
            {
                if (!portName.StartsWith("COM")) continue;
                try
                {
                    Connection.SetComPort(portName);
                    rValue = Connection.Connect(ComDeviceType.RS232);
                    if (rValue == ComDeviceType.RS232)
                    {
                        ConnectionInfo foundDevice = new ConnectionInfo() { URL = "serial://" + portName };
                        GetConnectionInfo(ref foundDevice);
                        if (foundDevice.Serial != Serial.ToString()) continue;
                        return foundDevice;
                    }
                }
                catch (Exception) { }
                finally { Connection.Disconnect(); }
            }
            return null;
        }

        /// <summary>
        /// Marks the connection as CONNECTED just long enough to read the serial. Clearing VALID
        /// makes the value count as not cached, and MINMAXVALID is set alongside it. The
        /// uint-to-int cast wraps large serials to negative numbers in the default unchecked
        /// context, for example 3000000000 becomes -1294967296.
        /// </summary>
        private int GetConnectionSerial()
        {
            ComStatus = ComStatus.CONNECTED;
            ClearFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.VALID);
            SetFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.MINMAXVALID);
            uint serial = GetComObjectValue<uint>(ComObjectType.SERIALNUMBER);
            ComStatus = ComStatus.OFFLINE;
            return (int)serial;
        }

        /// <summary>
        /// Fills ret with the device's identity, components and controller model. The same twelve
        /// objects (three names, serial, axis type, FSM type, two tech modules and four product
        /// numbers) are first marked not VALID but MINMAXVALID before being read. ComStatus is set
        /// back to OFFLINE at the end.
        /// </summary>
        private void GetConnectionInfo(ref ConnectionInfo ret)
        {
            ComStatus = ComStatus.CONNECTED;
            ClearFlag(ComObjectType.ILMUNAME1, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.ILMUNAME2, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.ILMUNAME3, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.AXISTYPE, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.FSMTYP, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.TYPTECHMODUL1, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.TYPTECHMODUL2, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOGEARBOX, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOLIMITSWITCH, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOLINEARUNIT, ComStatusFlags.VALID);
            ClearFlag(ComObjectType.PRODNOMOTOR, ComStatusFlags.VALID);
            SetFlag(ComObjectType.ILMUNAME1, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.ILMUNAME2, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.ILMUNAME3, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.SERIALNUMBER, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.AXISTYPE, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.FSMTYP, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.TYPTECHMODUL1, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.TYPTECHMODUL2, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOGEARBOX, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOLIMITSWITCH, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOLINEARUNIT, ComStatusFlags.MINMAXVALID);
            SetFlag(ComObjectType.PRODNOMOTOR, ComStatusFlags.MINMAXVALID);
            
            ReadILMUIdentification();
            uint serial = GetComObjectValue<uint>(ComObjectType.SERIALNUMBER);
            int axisType = GetComObjectValue<int>(ComObjectType.AXISTYPE);
            int fsmType = GetComObjectValue<int>(ComObjectType.FSMTYP);
            uint techModule1 = GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL1);
            uint techModule2 = GetComObjectValue<uint>(ComObjectType.TYPTECHMODUL2);
            int GBPno = GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            // Each product number is looked up in its component catalog. A lookup returning null
            // becomes an empty name in ret below.
            var gearboxUnitData = GetGearboxUnitData(GBPno);
            int LSno = GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);
            var limitSwitchData = GetLimitSwitchData(LSno);
            int Lno = GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            var linearUnitData = GetLinearUnitData(Lno);
            int Mno = GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            var motorData = GetMotorData(Mno);

            // The controller entry is looked up by ControllerType in obraVels.ControllerList. When
            // no entry matches, a placeholder named "Unknown" with the same type, software version
            // and hardware is used, so CurrentController is never null after this.
            CurrentController = obraVels.ControllerList.Find(x => x.ArsType == ControllerType);
            if (CurrentController != null)
            {
                CurrentController.SoftwareVersion = ControllerSoftwareVersion;
                CurrentController.HWConfig = ControllerHardware;
            }
            else
            {
                CurrentController = new ControllerData();
                CurrentController.SoftwareVersion = ControllerSoftwareVersion;
                CurrentController.Name = "Unknown";
                CurrentController.ArsType = ControllerType;
                CurrentController.HWConfig = ControllerHardware;
            }

            // Enum values the device reports but the enum does not define print as their number.
            // The two tech modules are joined with a single space.
            ret.FSMType = ((FsmType)fsmType).ToString();
            ret.TechModuleType = ((TechModuleType)(int)techModule1).ToString() + " " + ((TechModuleType)(int)techModule2).ToString();
            ret.Name = this.Name;
            ret.Model = CurrentController.ArsType;
            ret.ControllerName = CurrentController.ShortName;
            ret.Series = CurrentController.Series;
            ret.Serial = serial.ToString();
            ret.AxisType = (AxisType)axisType;
            // The timestamp is UTC, formatted as day.month.year and 24-hour time.
            ret.LastConnection = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss");
            ret.MotorName = motorData != null ? motorData.Name : "";
            ret.LinearUnitName = linearUnitData != null ? linearUnitData.Name : "";
            ret.LimitSwitchName = limitSwitchData != null ? limitSwitchData.Name : "";
            ret.GearboxName = gearboxUnitData != null ? gearboxUnitData.Name : "";

            LogEvent("Detected: " + ret.URL + " -> " + ret.Name + "  |  " + ret.Model + "  |  " + ret.Serial, 0, false, LogType.Debug, null);
            ComStatus = ComStatus.OFFLINE;
        }

        /// <summary>
        /// Loops while UDPServerRunning is set, awaiting one datagram at a time. Every sender is
        /// recorded as a UDP endpoint whatever the reply says. Receive errors, including the one
        /// from closing the socket, are swallowed and the flag is checked again.
        /// </summary>
        private async void PortChecker_OnDataReceived()
        {
            while (UDPServerRunning)
            {
                try
                {
                    var receivedResults = await PortChecker.ReceiveAsync();
                    string reply = System.Text.Encoding.UTF8.GetString(receivedResults.Buffer);

                    RespondingUDPEndpoints.Add(new ConnectionURL()
                    {
                        IP = receivedResults.RemoteEndPoint.Address.ToString(),
                        Port = receivedResults.RemoteEndPoint.Port,
                        ConnectMethod = ComDeviceType.UDP
                    });
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Calls ReadPosition for every index below MAXPOSITIONS. It then returns a new list of all
        /// cached entries sorted by Index, which also includes cache entries created elsewhere.
        /// </summary>
        internal List<PositionInfo> GetPositionDataListInternal()
        {
            for (int i = 0; i < MAXPOSITIONS; i++)
            {
                ReadPosition(i);
            }
            return PositionData.Values.OrderBy(x => x.Index).ToList();
        }

        /// <summary>
        /// Never returns null: a missing or null entry is replaced by an empty position built with
        /// the current TotalFeedConstant. The callers below already hold PointerAccessLocker; C#
        /// locks are reentrant, so taking it again here does not block.
        /// </summary>
        internal PositionInfo GetCachedPosition(int PositionIndex)
        {
            lock (PointerAccessLocker)
            {
                if (!PositionData.ContainsKey(PositionIndex) || PositionData[PositionIndex] == null)
                {
                    PositionData[PositionIndex] = new PositionInfo(TotalFeedConstant) { Index = PositionIndex };
                }
                return PositionData[PositionIndex];
            }
        }

        /// <summary>
        /// Returns null when setting the pointer fails. Otherwise the successor is stored on the
        /// cached entry and returned as the pair Successor1 and Successor2 from that entry.
        /// </summary>
        internal Tuple<uint, uint> GetPositionSuccessorsFromController(int PositionIndex)
        {
            lock (PointerAccessLocker)
            {
                PositionInfo Data = GetCachedPosition(PositionIndex);

                // The pointer must be written before the position objects, and the surrounding
                // lock keeps another thread from moving it between the write and the read.
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return null;

                Data.Successor = ReadComObjectFromController_Internal(ComObjectType.POSITIONSUCCESSOR).GetValue<uint>();
                Data.LastReadSuccessor = DateTime.UtcNow;
                return new Tuple<uint, uint>(Data.Successor1, Data.Successor2);
            }
        }

        /// <summary>
        /// A position counts as valid only if its end position read back as non-zero. It also
        /// returns false when setting the pointer fails.
        /// </summary>
        internal bool GetIsPositionValidFromController(int PositionIndex)
        {
            lock (PointerAccessLocker)
            {
                PositionInfo Data = GetCachedPosition(PositionIndex);

                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return false;

                Data.Endpos = ReadComObjectFromController_Internal(ComObjectType.POSITIONENDH).GetValue<double>();
                Data.LastReadEndpos = DateTime.UtcNow;
                if (Data.Endpos == 0) return false;
                return true;
            }
        }

        /// <summary>
        /// Reads the whole position into the cache and returns a clone, so callers cannot change
        /// the cached entry. It returns null if setting the pointer fails.
        /// </summary>
        internal PositionInfo GetPositionFromController(int PositionIndex)
        {
            lock (PointerAccessLocker)
            {
                PositionInfo Data = GetCachedPosition(PositionIndex);

                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return null;

                Data.Endpos = GetComObjectValue<double>(ComObjectType.POSITIONENDH);
                // When the end position marks the entry as invalid, the cache entry is replaced by
                // a fresh empty position, the remaining fields are not read, and a clone of the
                // fresh entry is returned.
                if (Data.IsInvalid)
                {
                    PositionData[PositionIndex] = new PositionInfo(TotalFeedConstant) { Index = PositionIndex };
                    Data = PositionData[PositionIndex];
                    // IsInvalid here is evaluated on the fresh object. rand.Next(n) yields 0 to
                    // n-1, and with n of 0 it yields 0.
                    Data.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (Data.IsInvalid ? 2 : 1))));
                    Data.LastReadSuccessor = DateTime.UtcNow;
                    Data.LastReadEndpos = DateTime.UtcNow;

                    return Data.Clone();
                }
                Data.Controlword = (PositionControlword)GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                Data.CurrentGain = GetComObjectValue<double>(ComObjectType.POSITIONCURRENTGAIN);
                Data.Successor = GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR);
                Data.Speed = GetComObjectValue<double>(ComObjectType.POSITIONSPEED);
                Data.Endspeed = GetComObjectValue<double>(ComObjectType.POSITIONENDSPEED);
                Data.Accel = GetComObjectValue<double>(ComObjectType.POSITIONACCEL);
                Data.Decel = GetComObjectValue<double>(ComObjectType.POSITIONDECEL);
                Data.TriggerRemainingDistance = GetComObjectValue<double>(ComObjectType.POSITIONRESTWEGTRIGGER);
                Data.TriggerRemainingTime = GetComObjectValue<double>(ComObjectType.POSITIONRESTZEITTRIGGER);
                Data.StartDelay = GetComObjectValue<double>(ComObjectType.POSITIONANFAHRVERZOEGERUNG);
                Data.JerkFree = GetComObjectValue<double>(ComObjectType.POSITIONRUCKFREI);
                Data.Controlword2 = (PositionControlword2)GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD2);
                Data.TorqueThreshold = GetComObjectValue<double>(ComObjectType.POSITIONDREHMOMENTSCHWELLE);
                Data.ToleranceTime = GetComObjectValue<double>(ComObjectType.POSITIONTOLERANZZEIT);

                // LastReadCompletely is pushed into the future by a random number of minutes. With
                // CacheValidIntervalInMins 10 and a valid entry, n is (int)(0.5*10*1)=5, so the
                // offset is 0 to 4 minutes. An offset of 3 keeps the entry fresh for 13 minutes in
                // ReadPositionTotalFeedConstantDependables, which spreads re-reads of different
                // positions apart.
                Data.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (Data.IsInvalid ? 2 : 1))));
                Data.LastReadSuccessor = DateTime.UtcNow;
                Data.LastReadEndpos = DateTime.UtcNow;

                return Data.Clone();
            }
        }

        /// <summary>
        /// Returns the cached instance itself, not a clone, while it is younger than
        /// CacheValidIntervalInMins. Otherwise the five feed-constant-dependent values are re-read
        /// from the controller. The freshness check runs outside the lock.
        /// </summary>
        internal PositionInfo ReadPositionTotalFeedConstantDependables(int PositionIndex)
        {
            PositionInfo Data = GetCachedPosition(PositionIndex);
            if ((DateTime.UtcNow - Data.LastReadCompletely).TotalMinutes < CacheValidIntervalInMins)
            {
                return Data;
            }
            else return GetPositionTotalFeedConstantDependablesFromController(PositionIndex);
        }

        internal PositionInfo GetPositionTotalFeedConstantDependablesFromController(int PositionIndex)
        {
            lock (PointerAccessLocker)
            {
                PositionInfo Data = GetCachedPosition(PositionIndex);

                // If the pointer cannot be set, the cached entry is returned unchanged instead of
                // null.
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return Data;

                Data.Endpos = GetComObjectValue<double>(ComObjectType.POSITIONENDH);
                Data.Speed = GetComObjectValue<double>(ComObjectType.POSITIONSPEED);
                Data.Endspeed = GetComObjectValue<double>(ComObjectType.POSITIONENDSPEED);
                Data.Accel = GetComObjectValue<double>(ComObjectType.POSITIONACCEL);
                Data.Decel = GetComObjectValue<double>(ComObjectType.POSITIONDECEL);

                return Data;
            }
        }

        /// <summary>
        /// Restores end position, speed, end speed, acceleration and deceleration from
        /// PositionDataBackup into the cache, then writes them to the controller. With no backup
        /// for the index, nothing is written and OK is returned.
        /// </summary>
        internal LogErrorCodes WritePositionTotalFeedConstantDependables(int PositionIndex)
        {
            lock (PointerAccessLocker)
            {
                if (!PositionDataBackup.ContainsKey(PositionIndex)) return LogErrorCodes.OK;
                PositionInfo Data = GetCachedPosition(PositionIndex);
                PositionInfo BackupData = PositionDataBackup[PositionIndex];


                Data.Endpos = BackupData.Endpos;
                Data.Speed = BackupData.Speed;
                Data.Endspeed = BackupData.Endspeed;
                Data.Accel = BackupData.Accel;
                Data.Decel = BackupData.Decel;
                return WritePositionTotalFeedConstantDependablesToController(PositionIndex, Data);
            }
        }

        internal LogErrorCodes WritePositionTotalFeedConstantDependablesToController(int PositionIndex, PositionInfo data)
        {
            lock (PointerAccessLocker)
            {
                LogErrorCodes error = LogErrorCodes.OK;

                // A failed pointer write returns NoWrite_ErrorReturned before any value is sent.
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return LogErrorCodes.NoWrite_ErrorReturned;

                // All five writes are attempted even if an earlier one fails. ExecuteAndMergeError
                // combines their results into the returned code.
                ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.POSITIONENDH, data.Endpos));
                ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.POSITIONSPEED, data.Speed));
                ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.POSITIONENDSPEED, data.Endspeed));
                ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.POSITIONACCEL, data.Accel));
                ExecuteAndMergeError(ref error, WriteComObject(ComObjectType.POSITIONDECEL, data.Decel));

                return error;
            }
        }

        /// <summary>
        /// Sends the object's currently stored value to the controller without changing it. An
        /// unknown type returns NoWrite_ObjectNotFound.
        /// </summary>
        private LogErrorCodes WriteComObject(ComObjectType ObjectType)
        {
            if (ComObjects.ContainsKey(ObjectType)) return WriteComObject(ComObjects[ObjectType]);
            else return LogErrorCodes.NoWrite_ObjectNotFound;
        }

        /// <summary>
        /// Adjusts, bounds-checks and stores the value, then sends it or handles it locally. The
        /// object's DataLocker is held for the whole sequence, including the send. A failed store
        /// returns NoWrite_UnknownError and nothing is sent.
        /// </summary>
        private LogErrorCodes WriteComObject(ComObject Object, object Value)
        {
            lock (Object.DataLocker)
            {
                // The value is adjusted before CheckBounds, so any replaced value is still
                // clamped. For example, a zero torque constant is turned into 1 and then
                // bounds-checked.
                BeforeSettingComObjectValue(Object, ref Value);
                Value = Object.CheckBounds(Value);
                if ((Object.OutUnitType == ComUnitType.POSH || Object.OutUnitType == ComUnitType.POSL) &&
                                    Value.GetType() != typeof(string))
                {
                    // Values for pos-objects on controller side are always double64
                    if (Value.GetType() == typeof(int))
                    {
                        // Position objects store int, uint and double inputs through SetValue64.
                        // Strings and other types fall back to SetValue.
                        if (!Object.SetValue64((int)Value, false)) return LogErrorCodes.NoWrite_UnknownError;
                    }
                    else if (Value.GetType() == typeof(uint))
                    {
                        if (!Object.SetValue64((uint)Value, false)) return LogErrorCodes.NoWrite_UnknownError;
                    }
                    else if (Value.GetType() == typeof(double))
                    {
                        if (!Object.SetValue64((double)Value, false)) return LogErrorCodes.NoWrite_UnknownError;
                    }
                    else if (!Object.SetValue(Value, false)) return LogErrorCodes.NoWrite_UnknownError;
                }
                else
                {
                    if (!Object.SetValue(Value, false)) return LogErrorCodes.NoWrite_UnknownError;
                }

                AfterSettingComObjectValue(Object);

                // IDs below 0xFF0000 are sent to the controller. Higher IDs are handled locally:
                // the Profinet device name goes through its pointer and data objects, and the
                // others only raise the change event.
                if ((int)Object.ID < 0xFF0000)
                {
                    return WriteComObject(Object);
                }
                else
                {
                    if (Object.ID == ComObjectType.PROFINETDEVICENAME)
                    {
                        WriteProfinetDevicename(ComObjectType.PROFINETNAMEPOINTER, ComObjectType.PROFINETNAMEDATA, Object.GetValue<string>());
                        return LogErrorCodes.OK;
                    }
                    RaiseComObjectChangedEvent(Object.ID);
                    return LogErrorCodes.OK;
                }
            }
        }

        /// <summary>
        /// Wraps the send in the before and after hooks and returns the send result. The after hook
        /// runs whether or not the send reported an error.
        /// </summary>
        private LogErrorCodes WriteComObject(ComObject Object)
        {
            BeforeWritingComObjectValueToController(Object);
            LogErrorCodes rValue = SendComObjectToController_Internal(Object);
            AfterWritingComObjectValueToController(Object);
            return rValue;
        }

        // Other functions
        private void BeforeSettingComObjectValue(ComObject Object, ref object Value)
        {
            // Only objects of the Controller register type are adjusted. All other objects pass
            // through unchanged.
            if (Object.RegisterType == RegisterType.Controller)
            {
                switch (Object.ID)
                {
                    case ComObjectType.TORQUECONSTANT:
                        if ((double)Value == 0) Value = 1;
                        break;
                    // Changing an index object clears VALID on the value it selects, so that value
                    // is read again for the new index. The two trigger index objects do the same
                    // for both of their left and right values.
                    case ComObjectType.ERRORACTIONINDEX:
                        ClearFlag(ComObjectType.ERRORACTION, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.ERRORMINACTIONINDEX:
                        ClearFlag(ComObjectType.ERRORMINACTION, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.POSTRIGGERINDEX:
                        ClearFlag(ComObjectType.POSTRIGGERLEFT, ComStatusFlags.VALID);
                        ClearFlag(ComObjectType.POSTRIGGERRIGHT, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.ROTORTRIGGERINDEX:
                        ClearFlag(ComObjectType.ROTORTRIGGERLEFT, ComStatusFlags.VALID);
                        ClearFlag(ComObjectType.ROTORTRIGGERRIGHT, ComStatusFlags.VALID);
                        break;
                    case ComObjectType.REFERENZFLAGS:
                        // Setting the reference flags first writes the reference method derived
                        // from them, before the flags themselves are stored.
                        WriteComObject(ComObjectType.REFERENZMETHODE, GetReferenzMethode((int)Value));
                        break;
                    case ComObjectType.REGLERFREIGABESELECTOR:
                        // The dynamic casts convert whatever numeric type is boxed in Value to int
                        // at run time. Outside the BL series, 18 becomes 2, 23 becomes 7 and then
                        // 1, 9 becomes 1, and 4 stays 4.
                        if (CurrentController.Series != "BL")
                        {
                            // Mode 17+ -> Mode - 16
                            if ((int)(dynamic)Value >= 17) { Value = (int)(dynamic)Value - 16; }
                            // Modes above 6 -> Mode 1
                            if ((int)(dynamic)Value > 6) Value = 1;
                        }
                        else
                        {
                            // In the BL series only 5 and 6 are changed, both to 17. Every other
                            // value passes through unchanged.
                            if ((int)(dynamic)Value == 5 || (int)(dynamic)Value == 6) Value = 17;
                        }
                        break;
                }
            }
        }
        #endregion Private Methods
    }
}
