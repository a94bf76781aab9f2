/*
 * Talks to a controller over a line-based ASCII command protocol, carried either by a serial port
 * (SerialCom) or by UDP (UDPCom). Connect picks the transport by probing serial ports and baud
 * rates before it falls back to UDP. It records the result in ComDevice, which WriteToSerialPort
 * and ReadFromSerialPort use to route each exchange. Each higher-level call (device info, baud
 * rate, save, reset, object reads and writes, S-record forwarding) builds one command, writes it
 * and usually reads one reply under WriteReadLocker. It then maps that reply to a status code or a
 * stored string. The connection settings are guarded separately by DataLocker.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;
using item.Logger;
using System.Diagnostics;

namespace item.ControllerCore
{
    internal class ParametrierConnection
    {
        /// <summary>
        /// Stays null if SerialCom's constructor throws; if only InitSerialPort throws, the created
        /// object is kept.
        /// </summary>
        public SerialCom SerialConnection;
        public UDPCom UDPConnection;

        #region Setting
        /// <summary>
        /// Port name used for RS232; "AUTO" or a blank value makes Connect scan every port whose
        /// name starts with "COM".
        /// </summary>
        public string ComPort
        {
            get { lock (DataLocker) { return _ComPort; } }
            set { lock (DataLocker) { _ComPort = value; } }
        }

        /// <summary>
        /// Transport that WriteToSerialPort and ReadFromSerialPort route to; with NONE they send
        /// nothing and return 0.
        /// </summary>
        public ComDeviceType ComDevice
        {
            get { lock (DataLocker) { return _ComDevice; } }
            set { lock (DataLocker) { _ComDevice = value; } }
        }

        public int USBIndex
        {
            get { lock (DataLocker) { return _USBIndex; } }
            set { lock (DataLocker) { _USBIndex = value; } }
        }

        public int BluetoothIndex
        {
            get { lock (DataLocker) { return _BluetoothIndex; } }
            set { lock (DataLocker) { _BluetoothIndex = value; } }
        }
        #endregion

        /// <summary>
        /// Filled by GetARSType, GetSWVersion and GetHWConfig from the controller's replies, and
        /// reset to empty by Disconnect.
        /// </summary>
        public string ARSType = "";
        public string ARSVersion = "";
        public string HWConfig = "";

        private string _ComPort;
        private ComDeviceType _ComDevice;
        private int _USBIndex;
        private int _BluetoothIndex;
        /// <summary>
        /// Last error code the controller sent in an error reply; cleared to 0 at the start of each
        /// ReadComObjectFromController and WriteComObjectToController, and read through
        /// GetErrorValue.
        /// </summary>
        private int ErrorValue;

        private ControllerCore Service;

        /// <summary>
        /// Transport that last passed Connect; Connect() with no argument, as Reset and Init call
        /// it, retries this one.
        /// </summary>
        private ComDeviceType LastSuccessfulComDevice = ComDeviceType.NONE;
        /// <summary>
        /// Held for every command/reply exchange so requests and replies from different threads
        /// cannot interleave; Monitor locks are reentrant, so nested calls such as Connect into
        /// TryRS232Port into SetBaudrate into GetBoot take it again on the same thread without
        /// blocking.
        /// </summary>
        private object WriteReadLocker = new object();
        /// <summary>
        /// Guards only the setting properties, so reading them does not wait behind an exchange
        /// that holds WriteReadLocker.
        /// </summary>
        private object DataLocker = new object();

        public event Action<object, LogMessageEventArgs> OnLogMessage;

        public ParametrierConnection(ControllerCore _Service)
        {
            Service = _Service;

            // Each transport is created in its own try, so one failing does not stop the other;
            // the failure is only reported through OnLogMessage.
            try
            {
                SerialConnection = new SerialCom();
                SerialConnection.InitSerialPort();
            }
            catch (Exception ex)
            {
                LogEvent("Unable to create a SerialComm connector.", 0,
                    true, LogType.Error, ex);
            }

            try
            {
                UDPConnection = new UDPCom();
            }
            catch (Exception ex)
            {
                LogEvent("Unable to open an UDP socket.", 0,
                    true, LogType.Error, ex);
            }
        }

        /// <summary>
        /// Packs the arguments into LogMessageEventArgs and raises OnLogMessage; with no subscriber
        /// the message is dropped.
        /// </summary>
        private void LogEvent(string _Message, int _ErrorCode, bool _ReportToUser = false, LogType _EventType = LogType.Info, Exception ex = null)
        {
            OnLogMessage?.Invoke(this, new LogMessageEventArgs
            {
                Message = _Message,
                ErrorCode = _ErrorCode,
                ReportToUser = _ReportToUser,
                EventType = _EventType,
                Exception = ex
            });
        }

        /// <summary>
        /// Returns the transport that passed its probe, or NONE after both have been closed; the
        /// whole probe runs under WriteReadLocker.
        /// </summary>
        public ComDeviceType Connect(ComDeviceType _Device = ComDeviceType.NONE)
        {
            lock (WriteReadLocker)
            {
                int status = 0;

                // NONE means reconnect the way that worked last; if nothing has worked yet this
                // stays NONE, neither branch below runs, and both transports are closed.
                if (_Device == ComDeviceType.NONE)
                    _Device = LastSuccessfulComDevice;

                // AUTO tries RS232 first and reaches UDP only if no serial port answers.
                if (_Device == ComDeviceType.RS232 || _Device == ComDeviceType.AUTO)
                {
                    // Set before probing so the writes inside TryRS232Port go to the serial
                    // transport.
                    ComDevice = ComDeviceType.RS232;
                    if (ComPort == "AUTO" || string.IsNullOrWhiteSpace(ComPort))
                    {
                        // The first port that opens and answers wins; its name is saved in
                        // ComPort, so the next Connect goes straight to it instead of scanning
                        // again.
                        foreach (string port in SerialPort.GetPortNames())
                        {
                            // Dirty fix remove non COMPs
                            if (!port.StartsWith("COM")) continue;

                            if (TryRS232Port(port))
                            {
                                SetComDevice(ComDeviceType.RS232);
                                LastSuccessfulComDevice = ComDeviceType.RS232;
                                SetComPort(port);
                                return ComDevice;
                            }
                        }
                    }
                    else
                    {
                        if (TryRS232Port(ComPort))
                        {
                            SetComDevice(ComDeviceType.RS232);
                            LastSuccessfulComDevice = ComDeviceType.RS232;
                            return ComDevice;
                        }
                    }
                    // No serial port answered, so the serial port is released before UDP is tried.
                    SerialConnection.Close();
                }

                if (_Device == ComDeviceType.UDP || _Device == ComDeviceType.AUTO)
                {
                    // Routes the status probe in CheckStatus over UDP.
                    ComDevice = ComDeviceType.UDP;
                    UDPConnection.Connect();
                    // UDP counts as connected only if object 15 can be read back as a well-formed
                    // value reply.
                    if (CheckStatus(ref status))
                    {
                        SetComDevice(ComDeviceType.UDP);
                        LastSuccessfulComDevice = ComDeviceType.UDP;
                        return ComDevice;
                    }
                }
                // Closes both transports and leaves ComDevice NONE, which turns later exchanges
                // into no-ops returning 0.
                SetComDevice(ComDeviceType.NONE);
                return ComDevice;
            }
        }

        public void ClearConnection()
        {
            lock (WriteReadLocker)
            {
                // Only the active transport is cleared; with NONE nothing happens.
                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        SerialConnection.ClearConnection();
                        break;
                    case ComDeviceType.UDP:
                        UDPConnection.ClearConnection();
                        break;
                }
            }
        }

        public void Disconnect()
        {
            lock (WriteReadLocker)
            {
                // Only the active transport is closed; afterwards the device info strings are
                // emptied and later exchanges return 0 until Connect runs again.
                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        SerialConnection.Close();
                        break;
                    case ComDeviceType.UDP:
                        UDPConnection.Close();
                        break;
                }
                ARSType = "";
                ARSVersion = "";
                HWConfig = "";
                ComDevice = ComDeviceType.NONE;
            }
        }

        #region Set communication properties
        /// <summary>
        /// converts a hexadecimal number contained in a character array to an int.
        /// </summary>
        /// <param name="InputString">char array</param>
        public static int HexToInt(byte[] InputString)
        {
            // Reads hex digits of either case from the start and stops at the first other
            // character, so "1A:FF" gives 0x1A = 26, and an empty array or a leading non-digit
            // gives 0. Each digit shifts the result left 4 bits, so only the last 8 digits of a
            // longer run survive.
            try
            {
                int n = 0;
                int b;
                char c;
                for (int i = 0; i < InputString.Length; i++)
                {
                    c = Convert.ToChar(InputString[i]);
                    if ((c >= '0') && (c <= '9')) b = c - '0';
                    else if ((c >= 'A') && (c <= 'F')) b = c - 'A' + 10;
                    else if ((c >= 'a') && (c <= 'f')) b = c - 'a' + 10;
                    else break;
                    n = (n << 4) | b;
                }
                return n;
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid number conversion in htoi - Wrong format", ex);
            }
        }

        /// <summary>
        /// RS232 input
        /// </summary>
        public void SetRS232Port(string portname)
        {
            ComPort = portname;
        }

        /// <summary>
        /// UDP input
        /// </summary>
        public void SetUDPIPAddress(string IP, int Port)
        {
            UDPConnection.SetUDPIPAddress(IP, Port);
        }

        public void SetUDPForwardMessageMode(bool IsFwdMode = true)
        {
            UDPConnection.SendFWDData = IsFwdMode;
        }

        public void SetComDevice(ComDeviceType _ComDevice)
        {
            // Closes whichever transports are not chosen, so at most one stays open; ComDevice is
            // set afterwards, outside this lock, through its DataLocker-guarded setter.
            lock (WriteReadLocker)
            {
                if (_ComDevice != ComDeviceType.RS232) SerialConnection.Close();
                if (_ComDevice != ComDeviceType.UDP) UDPConnection.Close();
            }
            ComDevice = _ComDevice;
        }

        public void SetComPort(string _ComPort)
        {
            ComPort = _ComPort;
        }
        #endregion

        #region Actions
        public bool SetBaudrate(int Baudrate)
        {
            lock (WriteReadLocker)
            {
                // The BAUD command goes out at the old rate; only after "OK!" is the local port
                // switched, pending data cleared and BOOT? used at the new rate to confirm both
                // ends agree.
                if (SendBaudrate(Baudrate))
                {
                    // Sets the serial port's rate directly, whatever ComDevice is.
                    SerialConnection._serialPort.BaudRate = Baudrate;
                    ClearConnection();
                    return GetBoot();
                }
                return false;
            }
        }

        public void SetBootBaudrate()
        {
            // Sent without reading a reply.
            WriteToSerialPort("B115200\r");
        }

        public int GetErrorValue()
        {
            return ErrorValue;
        }

        public bool GetBoot()
        {
            lock (WriteReadLocker)
            {

                string buf = "BOOT?\r";
                WriteToSerialPort(buf);
                int count = ReadFromSerialPort(ref buf);
                // Succeeds only if the reply begins with "APPLICATION\r"; the length check keeps
                // Substring from throwing on shorter replies.
                if (buf.Length >= 12 && buf.Substring(0, 12) == "APPLICATION\r") return true;
                return false;
            }
        }

        public bool GetARSType()
        {
            lock (WriteReadLocker)
            {
                string buf = "TYP?\r";
                WriteToSerialPort(buf);
                int count = ReadFromSerialPort(ref buf);
                // Expects a count of 9: "TYP:", the four stored characters and one more that is
                // not kept.
                if (count == 9 && buf.StartsWith("TYP:"))
                {
                    ARSType = buf.Substring(4, 4);
                    return true;
                }
                return false;
            }
        }

        public bool GetHWConfig()
        {
            lock (WriteReadLocker)
            {
                string buf = "HWCFG?\r";
                WriteToSerialPort(buf);
                int count = ReadFromSerialPort(ref buf);
                // Expects a count of 15: "HWCFG:", the 8 stored characters and one more that is
                // not kept.
                if (count == 15 && buf.StartsWith("HWCFG:"))
                {
                    HWConfig = buf.Substring(6, 8);
                    return true;
                }
                return false;
            }
        }

        public bool GetSWVersion()
        {
            lock (WriteReadLocker)
            {
                string buf = "VERSSOFT?\r";
                int count = WriteToSerialPort(buf);
                int rcvdCount = ReadFromSerialPort(ref buf);
                // Expects a count of 19: "VERSSOFT:" (9 characters), the 9 stored version
                // characters and one more; the count test comes first, so Substring runs only when
                // 19 characters were counted.
                if ((19 == rcvdCount) && "VERSSOFT:" == (buf.Substring(0, 9)))
                {
                    ARSVersion = buf.Substring(9, 9);
                    return true;
                }
                return false;
            }
        }

        public bool SendBaudrate(int Baudrate)
        {
            lock (WriteReadLocker)
            {
                string buf = string.Format("BAUD{0}\r", Baudrate);
                int count = WriteToSerialPort(buf);
                int rcvdCount = ReadFromSerialPort(ref buf);
                // A reply shorter than 3 characters, for example an empty line, counts as a
                // refusal.
                if (buf.StartsWith("OK!"))
                {
                    return true;
                }
                return false;
            }
        }

        public bool SaveParams()
        {
            lock (WriteReadLocker)
            {
                string buf = "SAVE!" + '\r';
                int count = WriteToSerialPort(buf);
                int counter = 0;
                // Saving can take several reads. Up to 49 replies (counter 1 to 49) are read until
                // one counted as exactly 6 characters and starting with "DONE." arrives; every
                // other reply is discarded.
                while (++counter < 50)
                {
                    int rcvdCount = ReadFromSerialPort(ref buf);
                    if (rcvdCount == 6 && buf.Substring(0, 5) == "DONE.")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool Reset()
        {
            lock (WriteReadLocker)
            {
                string buf = "RESET!\r";
                int count = WriteToSerialPort(buf);
                // The controller restarts after RESET!, so the code waits 3 s and then makes up to
                // 19 reconnect attempts 250 ms apart, about 7.75 s of sleeping plus Connect's own
                // time. WriteReadLocker is held throughout, so exchanges on other threads wait.
                Thread.Sleep(3000);
                int Retry = 0;
                while (++Retry < 20)
                {
                    Thread.Sleep(250);
                    if (Connect() != ComDeviceType.NONE)
                    {
                        ClearConnection();
                        return true;
                    }
                }
                return false;
            }
        }

        public bool Init()
        {
            lock (WriteReadLocker)
            {
                string buf = "INIT!\r";
                int count = WriteToSerialPort(buf);
                // Same wait-and-reconnect sequence as Reset, this time after INIT!.
                Thread.Sleep(3000);
                int Retry = 0;
                while (++Retry < 20)
                {
                    Thread.Sleep(250);
                    if (Connect() != ComDeviceType.NONE)
                    {
                        ClearConnection();
                        return true;
                    }
                }
                return false;
            }
        }

        public int WriteComObjectToController(RegisterType Register, int Nr, int k, int Value, byte DataSize)
        {
            lock (WriteReadLocker)
            {
                // Return codes shared by the object read/write paths: 0 for no device or an empty
                // reply, 1 for success, 2 when the controller sent an error (ErrorValue holds its
                // code), and 3 for an unparsable reply, an exception or a mismatch.
                if (ComDevice == ComDeviceType.NONE) return 0;

                ErrorValue = 0;

                // CAN objects go through SDO commands, all others through the OW: command. The
                // casts narrow the values, e.g. Nr 0x12345 becomes 0x2345 for SDO; DataSize picks
                // 2, 4 or 8 hex digits in SetSDOValue.
                if (Register == RegisterType.CAN) return SetSDOValue((ushort)Nr, (byte)k, Value, DataSize);
                else return SetKOValue(Nr, k, Value);
            }
        }

        public int ReadComObjectFromController(RegisterType Register, char Specifier, int Nr, int k, ref int Value)
        {
            lock (WriteReadLocker)
            {
                if (ComDevice == ComDeviceType.NONE) return 0;

                ErrorValue = 0;

                if (Register == RegisterType.CAN)
                {
                    // CAN reads support only 'R'; any other specifier returns 3 without contacting
                    // the controller.
                    if (Specifier != 'R') return 3;

                    int DataType = 0;
                    // The data size that GetSDOValue infers is discarded here.
                    return GetSDOValue((ushort)Nr, (byte)k, ref Value, ref DataType);
                }
                else return GetKOValue(Specifier, (short)Nr, (byte)k, ref Value);
            }
        }

        public int SendS0Record(string S0Record)
        {
            lock (WriteReadLocker)
            {
                string buf = "FWDS:" + S0Record;
                // Only the serial framing gets a trailing CR; over UDP the text is sent without
                // one.
                if (ComDevice == ComDeviceType.RS232) buf += '\r';
                WriteToSerialPort(buf);

                int count = ReadFromSerialPort(ref buf);
                return GetFWDError(buf);
            }
        }

        public int SendSRecord(string SRecord)
        {
            lock (WriteReadLocker)
            {
                // The length field is the record length as at least 4 hex digits, e.g. a
                // 26-character record gives "FWDT:001A" followed by the record; lengths above
                // 0xFFFF make the field wider.
                string len = string.Format("{0:X4}", SRecord.Length);
                string buf = "FWDT:" + len + SRecord;
                if (ComDevice == ComDeviceType.RS232) buf += '\r';
                WriteToSerialPort(buf);
                int count = ReadFromSerialPort(ref buf);
                return GetFWDError(buf);
            }
        }

        public int SendForwardEnd()
        {
            lock (WriteReadLocker)
            {
                string buf = "FWDE";
                if (ComDevice == ComDeviceType.RS232) buf += '\r';
                WriteToSerialPort(buf);

                int count = ReadFromSerialPort(ref buf);

                int errorcode = GetFWDError(buf);
                // Unlike the other FWD calls, this one passes on only positive codes, so an
                // unparsable reply (-1) comes back as 0.
                if (errorcode > 0) return errorcode;
                return 0;
            }
        }

        public int SendForwardCancel()
        {
            lock (WriteReadLocker)
            {
                string buf = "FWDC";
                if (ComDevice == ComDeviceType.RS232) buf += '\r';
                WriteToSerialPort(buf);
                int count = ReadFromSerialPort(ref buf);
                return GetFWDError(buf);
            }
        }
        #endregion

        #region communication methods
        private int WriteToSerialPort(string Buffer)
        {
            lock (WriteReadLocker)
            {
                int writeReturn = 0;
                // With ComDevice NONE nothing is sent and 0 is returned.
                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        writeReturn = SerialConnection.WriteToSerialPort(Buffer);
                        break;
                    case ComDeviceType.UDP:
                        writeReturn = UDPConnection.WriteToSerialPort(Buffer);
                        break;
                }
                return writeReturn;
            }
        }

        private int ReadFromSerialPort(ref string Buffer)
        {
            lock (WriteReadLocker)
            {
                int readreturn = 0;
                // With ComDevice NONE the buffer is left as passed in and 0 is returned.
                switch (ComDevice)
                {
                    case ComDeviceType.RS232:
                        readreturn = SerialConnection.ReadFromSerialPort(ref Buffer);
                        break;
                    case ComDeviceType.UDP:
                        readreturn = UDPConnection.ReadFromSerialPort(ref Buffer);
                        break;
                }
                return readreturn;
            }
        }

        private int SetSDOValue(ushort Index, byte SubIndex, int Value, int DataType)
        {
            try
            {

                lock (WriteReadLocker)
                {
                    // The request is "=", the index as 4 hex digits, the subindex as 2, a colon
                    // and then the value, e.g. Index 0x6040, SubIndex 0, Value 15, DataType 2
                    // gives "=604000:000F\r".
                    string buf = string.Format("={0:X4}{1:X2}:", Index, SubIndex);
                    string val;
                    // DataType 1 masks to the low byte and 2 to the low 16 bits; any other value
                    // sends all 32 bits as 8 digits, so -1 with DataType 1 becomes "FF".
                    if (DataType == 1) val = string.Format("{0:X2}" + '\r', Value & 0x000000FF);
                    else if (DataType == 2) val = string.Format("{0:X4}" + '\r', Value & 0x0000FFFF);
                    else val = string.Format("{0:X8}" + '\r', Value);
                    buf += val;
                    int count = WriteToSerialPort(buf);

                    int rcvdCount = ReadFromSerialPort(ref buf);
                    if (rcvdCount == 0) return 0;

                    // The trailing CR is removed from both the text and the count, so the length
                    // checks below compare text only.
                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        rcvdCount--;
                    }
                    // The reply is parsed only when its length without CR equals the write's
                    // return value minus one.
                    if (rcvdCount == (count - 1))
                    {
                        byte[] b = null;
                        if (buf.Substring(0, 1) == "=")
                        {
                            // Substring(5) skips "=" and the four index digits, and HexToInt stops
                            // at the colon, so "=604000:000F" yields subindex 0, which must match
                            // the one sent for 1 to be returned.
                            b = Encoding.ASCII.GetBytes(buf.Substring(5));

                            try
                            {
                                if (HexToInt(b) == SubIndex) return 1;
                            }
                            catch (Exception ex)
                            {
                                LogEvent("Invalid number conversion in HexToInt - Wrong format", 20, 
                                    true, LogType.Warn, ex);
                                return 3;
                            }
                        }
                        else if (buf.Substring(0, 1) == "!")
                        {
                            // A reply starting with "!" carries the controller's error code in
                            // hex; it is stored in ErrorValue and 2 is returned.
                            b = Encoding.ASCII.GetBytes(buf.Substring(1));

                            try
                            {
                                ErrorValue = HexToInt(b);
                            }
                            catch (Exception ex)
                            {
                                LogEvent("Invalid number conversion in HexToInt - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                    true, LogType.Warn, ex);
                                return 3;
                            }
                            return 2;
                        }
                        else Debugger.Break();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the transport or from parsing ends here, and the method
                // returns 3.
                LogEvent("SDO Write Exception", (int)LogErrorCodes.SDOWriteException, 
                    true, LogType.Warn, ex);
            }
            return 3;
        }

        private int GetSDOValue(ushort Index, byte SubIndex, ref int Value, ref int DataType)
        {
            try
            {

                lock (WriteReadLocker)
                {
                    string buf;
                    // A subindex of 0 is left out of the request, giving "?6040\r", while subindex
                    // 1 gives "?604001\r".
                    if (SubIndex == 0) buf = string.Format("?{0:X4}" + '\r', Index);
                    else buf = string.Format("?{0:X4}{1:X2}" + '\r', Index, SubIndex);

                    int count = WriteToSerialPort(buf);

                    int rcvdCount = ReadFromSerialPort(ref buf);
                    if (rcvdCount == 0) return 0;

                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        rcvdCount--;
                    }
                    if (buf.Substring(0, 1) == "=")
                    {
                        // The reply has the shape "=IIIISS:value": Substring(5) yields the
                        // subindex (HexToInt stops at the colon) and Substring(8) yields the
                        // value.
                        byte[] b = Encoding.ASCII.GetBytes(buf.Substring(5));
                        try
                        {
                            // A subindex that does not match skips the value and ends at return 3.
                            if (HexToInt(b) == SubIndex)
                            {
                                b = Encoding.ASCII.GetBytes(buf.Substring(8));
                                Value = HexToInt(b);

                                // The data size is inferred from the reply length without CR: 8
                                // header characters plus 2, 4 or 8 hex digits gives 10, 12 or 16,
                                // i.e. 1, 2 or 4 bytes; any other length gives 0.
                                DataType = 0;
                                if (rcvdCount == 10) DataType = 1;
                                else if (rcvdCount == 12) DataType = 2;
                                else if (rcvdCount == 16) DataType = 4;
                                return 1;

                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                true, LogType.Warn, ex);
                            return 3;
                        }
                    }
                    else if (buf.Substring(0, 1) == "!")
                    {
                        byte[] b = Encoding.ASCII.GetBytes(buf.Substring(1));
                        try
                        {
                            ErrorValue = HexToInt(b);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                true, LogType.Warn, ex);
                            return 3;
                        }
                        return 2;
                    }
                    else Debugger.Break();
                }
            }
            catch (Exception ex)
            {
                LogEvent("SDO Read Exception", (int)LogErrorCodes.SDOReadException, 
                    true, LogType.Warn, ex);
            }
            return 3;
        }

        private int SetKOValue(int Nr, int k, int Value)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string buf;
                    // The request is "OW:", the object number as 4 hex digits, a colon and the
                    // value as 8 hex digits, with k and a colon inserted before the number when k
                    // is not 0; e.g. Nr 15, k 1, Value 255 gives "OW:1:000F:000000FF\r".
                    if (k == 0) buf = string.Format("OW:{0:X4}:{1:X8}" + '\r', Nr, Value);
                    else buf = string.Format("OW:{0:D1}:{1:X4}:{2:X8}" + '\r', k, Nr, Value);
                    int count = WriteToSerialPort(buf);

                    int rcvdCount = ReadFromSerialPort(ref buf);
                    if (rcvdCount == 0) return 0;

                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        rcvdCount--;
                    }
                    // A reply shorter than 3 characters makes Substring throw, and the outer catch
                    // returns 3.
                    if (buf.Substring(0, 3) == "OK!") return 1;
                    else if (rcvdCount == 11 && buf.Substring(2, 1) == ":")
                    {
                        byte[] b = Encoding.ASCII.GetBytes(buf.Substring(3));
                        try
                        {
                            ErrorValue = HexToInt(b);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                true, LogType.Warn, ex);
                            return 3;
                        }
                        return 2;
                    }
                    else Debugger.Break();
                }
            }
            catch (Exception ex)
            {
                LogEvent("KO Write Exception", (int)LogErrorCodes.KOWriteException, 
                    true, LogType.Warn, ex);
            }
            return 3;
        }

        /// <summary>
        /// send string "OR:xxxx",reads the answer string e.g. "R:xxxx:zzzzzzzz" from the ARS and converts the number
        /// into an int. 
        /// </summary>
        private int GetKOValue(char Specifier, int Nr, int k, ref int Value)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    string buf;
                    // The request is "O", Specifier, a colon, an optional k and colon, then the
                    // object number as 4 hex digits; CheckStatus's call ('R', 15, 1) sends
                    // "OR:1:000F\r".
                    if (k == 0) buf = string.Format("O{0}:{1:X4}" + '\r', Specifier, Nr);
                    else buf = string.Format("O{0}:{1:D1}:{2:X4}" + '\r', Specifier, k, Nr);

                    int count = WriteToSerialPort(buf);
                    int rcvdCount = ReadFromSerialPort(ref buf);
                    if (rcvdCount == 0) return 0;

                    if (buf.EndsWith("\r"))
                    {
                        buf = buf.Substring(0, buf.Length - 1);
                        rcvdCount--;
                    }

                    // A value reply is 13 characters, "NNNN:VVVVVVVV". HexToInt over the whole
                    // text stops at the colon and gives the echoed object number, held in k, which
                    // must equal Nr; the 8 digits after it become Value. A number mismatch falls
                    // through to return 3.
                    if (rcvdCount == 13 && buf.Substring(4, 1) == ":")
                    {
                        byte[] b = Encoding.ASCII.GetBytes(buf);
                        try
                        {
                            k = HexToInt(b);
                            if (k == Nr)
                            {
                                b = Encoding.ASCII.GetBytes(buf.Substring(5));
                                Value = HexToInt(b);
                                return 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                true, LogType.Warn, ex);
                            return 3;
                        }
                    }
                    else if (rcvdCount == 11 && buf.Substring(2, 1) == ":")
                    {
                        byte[] b = Encoding.ASCII.GetBytes(buf.Substring(3));
                        try
                        {
                            ErrorValue = HexToInt(b);
                        }
                        catch(Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                true, LogType.Warn, ex);
                            return 3;
                        }
                        return 2;
                    }

                }
            }
            catch (Exception ex)
            {
                LogEvent("KO Read Exception", (int)LogErrorCodes.KOReadException, true, LogType.Warn, ex);
            }
            return 3;
        }

        public int GetTelegramData(ref string ReadTelegram, ref string SendTelegram)
        {
            try
            {
                lock (WriteReadLocker)
                {
                    // Requests the send telegram; a reply of 10 or fewer characters, or one that
                    // starts with the request itself, counts as no data and returns 0.
                    string buf = string.Format("DS:4:01" + '\r');
                    int count = WriteToSerialPort(buf);
                    string answer = "";
                    int rcvdcount = ReadFromSerialPort(ref answer);
                    if (rcvdcount <= 10 || answer.StartsWith(buf))
                    {
                        return 0;
                    }
                    // The telegram is the text from index 8 up to the first CR; in a reply without
                    // a CR the length turns negative, Substring throws and the catch returns 0.
                    SendTelegram = answer.Substring(8, answer.IndexOf("\r") - 8);

                    // Same exchange for the receive telegram; 1 is returned only when both
                    // succeed.
                    buf = string.Format("DR:4:01" + '\r');
                    count = WriteToSerialPort(buf);
                    answer = "";
                    rcvdcount = ReadFromSerialPort(ref answer);
                    if (rcvdcount <= 10 || answer.StartsWith(buf))
                    {
                        return 0;
                    }
                    ReadTelegram = answer.Substring(8, answer.IndexOf("\r") - 8);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                LogEvent("Telegram Read Exception", (int)LogErrorCodes.TelegramReadException, true, LogType.Warn, ex);
            }
            return 0;
        }
        #endregion

        #region communication checker
        private bool CheckStatus(ref int status)
        {
            // Connection test: reading object 15 with k 1 must give a well-formed value reply; the
            // value itself is only handed back through status.
            int returnvalue = GetKOValue('R', 15, 1, ref status);
            if (returnvalue == 1) return true;
            else return false;
        }

        private bool CheckStatusSerial(ref int status)
        {
            // Probes BOOT? at the port's current rate, then steps down through 115200, 57600,
            // 38400, 28800, 19200 and 14400, stopping at the first rate that answers; if none
            // does, the port is left at 9600 without a BOOT? check at that rate.
            if (!GetBoot())
            {
                SerialConnection._serialPort.BaudRate = 115200;
                if (!GetBoot())
                {
                    SerialConnection._serialPort.BaudRate = 57600;
                    if (!GetBoot())
                    {
                        SerialConnection._serialPort.BaudRate = 38400;
                        if (!GetBoot())
                        {
                            SerialConnection._serialPort.BaudRate = 28800;
                            if (!GetBoot())
                            {
                                SerialConnection._serialPort.BaudRate = 19200;
                                if (!GetBoot())
                                {
                                    SerialConnection._serialPort.BaudRate = 14400;
                                    if (!GetBoot())
                                    {
                                        SerialConnection._serialPort.BaudRate = 9600;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Whatever rate was reached, the result depends only on the object 15 read, as in
            // CheckStatus.
            int returnvalue = GetKOValue('R', 15, 1, ref status);
            if (returnvalue == 1) return true;
            else return false;
        }
        #endregion

        #region support functions
        private bool TryRS232Port(string portname)
        {
            lock (WriteReadLocker)
            {
                int status = 0;
                try
                {
                    // A port that cannot be opened makes the probe return false, and Connect moves
                    // on to the next port.
                    SerialConnection.Open(portname);
                }
                catch (Exception)
                {
                    return false;
                }

                // Set before the probes so they are routed to this port.
                ComDevice = ComDeviceType.RS232;

                if (CheckStatusSerial(ref status))
                {
                    // Once the controller answers, the link is moved to 115200; whether that
                    // switch succeeds does not change the return value.
                    SetBaudrate(115200);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps a forwarding reply to 0 for "OK!", to the hex code from an "FWDERR:" reply, or to
        /// -1 otherwise.
        /// </summary>
        private int GetFWDError(string buf)
        {
            lock (WriteReadLocker)
            {
                // A leading '>' prompt is dropped before the reply is parsed. An empty reply gives
                // -1 below.
                if (buf.Length > 0 && buf[0] == '>') buf = buf.Substring(1);
                // A reply of at least 4 characters that starts with "OK!", once the prompt is
                // dropped, means success.
                if (buf.Length >= 4 && (buf.Substring(0, 3) == "OK!")) return 0;
                if (buf.Length >= 12)
                {
                    if (buf.Substring(0, 7) == "FWDERR:")
                    {
                        int values;
                        byte[] b = null;
                        // The five characters after "FWDERR:" are read as hex, e.g. "FWDERR:0001A"
                        // gives 26; HexToInt stops early at any non-hex character.
                        b = Encoding.ASCII.GetBytes(buf.Substring(7, 5));
                        try
                        {
                            values = HexToInt(b);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Invalid number conversion in HexToInt - Wrong format", (int)LogErrorCodes.InvalidHexConversion, 
                                true, LogType.Warn, ex);
                            return -1;
                        }
                        return values;
                    }
                }
                // Anything else, including an empty reply, gives -1.
                return -1;
            }
        }
        #endregion
    }
}
