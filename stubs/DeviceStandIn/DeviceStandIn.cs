// A plain device stand-in, not the controller. It answers the library's wire protocol on this
// machine (UDP on loopback, optionally a serial pseudo-terminal) for tests and local trials. It keeps
// a register memory keyed by (index, sub-index), reads back what the library wrote, and computes the
// few reactions the library waits for (power stage, moves to a position slot, referencing, stop,
// clearing errors, SD card, error buffer, telegram process data, calibration and identification runs,
// jog/speed/torque motion, digital outputs). Nothing here is taken from the real device.
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using item.ControllerCore;

namespace Stubs
{
    public class DeviceStandIn : IDisposable
    {
        #region Registers and bits

        // Status-word bits, from the library's StatusWord enum
        static readonly int Betriebsbereit = (int)StatusWord.Betriebsbereit;
        static readonly int EndstufeAktiv = (int)StatusWord.EndstufeAktiv;
        static readonly int Reglerfreigabe = (int)StatusWord.Reglerfreigabe;
        static readonly int IstPositionErreicht = (int)StatusWord.IstPositionErreicht;
        static readonly int ReferenceFahrtAktiv = (int)StatusWord.ReferenceFahrtAktiv;
        static readonly int ReferenceIsValid = (int)(StatusWord.ReferenceIsValid | StatusWord.PositionReference);
        static readonly int ResetAktiv = (int)StatusWord.ResetAktiv;
        // Not in StatusWord: the library tests it raw (0x1000) as "drive under control" during the start-torque search
        const int InControl = 0x1000;

        // Register indices the reactions use
        public const int STATUSWORD = 15, REGLERFREIGABE = 16, SPEEDACTUAL = 377, POSACTUAL = 427,
            CLEARERRORS = 594, CLEARWARNINGS = 595, ERRORS_MAIN_1_32 = 604, ERRORS_MAIN_33_64 = 605,
            ERRORS_MAIN_65_96 = 606, ERRORINDEX = 624, ERRORBUFFER_NR = 625, ERRORBUFFER_INFO = 626,
            ERRORBUFFER_TIME = 627, ERRORS_SUB_ERROR_INDEX = 628, ERRORS_SUB_ERROR_0_9 = 629,
            BETRIEBSDAUER = 704, SERIALNUMBER = 728, POSITIONPOINTER = 1365, POSITIONENDH = 1428,
            POSITIONENDL = 1429, POSITIONSPEED = 1430, SDCARDCOMMAND = 1776,
            DREHZAHLSOLLWERT = 338, DREHMOMENTSOLLWERT = 344, BETRIEBSART = 564, AUTOPARAM = 712,
            DIGITALOUTPUTS = 1080, DIGITALOUTFUNCTIONS = 1092, IDENTCONTROL = 2016, IDENTMOKSTATUS = 2018;

        // Data register (index | sub-index << 16) -> pointer register whose value selects the data register's slot
        static readonly Dictionary<int, int> PointerOf = BuildPointers();

        static Dictionary<int, int> BuildPointers()
        {
            var p = new Dictionary<int, int>();
            for (int i = 1424; i <= 1445; i++) p[i] = POSITIONPOINTER;
            p[625] = p[626] = p[627] = p[630] = ERRORINDEX;
            p[629] = ERRORS_SUB_ERROR_INDEX;
            p[617] = 616; p[619] = 618;
            p[196] = p[197] = 194; p[198] = p[199] = 195;
            p[1189] = p[1190] = 1188;
            p[905] = 904; p[907] = 906; p[937] = 936;
            // Telegram data objects (sub-index 4): receive 17-26 and send 33-42 of the selected telegram
            for (int i = 0; i < 10; i++) { p[17 + i | 4 << 16] = 896; p[33 + i | 4 << 16] = 897; }
            return p;
        }

        /// <summary>Start values: enough for the library's connect sequence to pass.</summary>
        static Dictionary<(int, int, int), int> Defaults() => EmptyTelegrams(new()
        {
            [(STATUSWORD, 1, 0)] = Betriebsbereit,
            [(SERIALNUMBER, 0, 0)] = 12345,
            [(1504, 0, 0)] = 1001,                 // PRODNOMOTOR
            [(1505, 0, 0)] = 2001,                 // PRODNOLINEARUNIT
            [(1506, 0, 0)] = 3001,                 // PRODNOGEARBOX
            [(1507, 0, 0)] = 4001,                 // PRODNOTEMPSENSOR
            [(1514, 0, 0)] = 5001,                 // PRODNOLIMITSWITCH
            [(1511, 0, 0)] = Word("STAN"),         // ILMUNAME1-3
            [(1512, 0, 0)] = Word("D-IN"),
            [(548, 0, 0)] = 0x00080000,            // CONFIGWORD224: no positioning without reference
            [(492, 0, 0)] = 9,                     // MOTOR_PARAMETER_SAVE_MASK
            [(493, 0, 0)] = 9,                     // MOTOR_PARAMETER_LOAD_MASK
            [(826, 0, 0)] = 1, [(827, 0, 0)] = 100,  // POSNUMERATOR / POSDIVISOR
            [(831, 0, 0)] = 60, [(832, 0, 0)] = 100, // SPEEDNUMERATOR / SPEEDDIVISOR
            [(836, 0, 0)] = 60, [(837, 0, 0)] = 100, // ACCELNUMERATOR / ACCELDIVISOR
            [(716, 0, 0)] = 0x1000,                // TORQUECONSTANT 1.0
            [(0x6092, 1, 0)] = 1, [(0x6092, 2, 0)] = 1, // CAN feed constant
            [(87, 4, 0)] = 1, [(88, 4, 0)] = 1,    // Profibus feed constant
            [(564, 0, 0)] = 16,                    // BETRIEBSART: positioning
            [(1100, 0, 0)] = 0x60,                 // DIGITALINPUTS: din 4 and 5 (power, enable)
            [(1064, 0, 0)] = 10 * 65536, [(1065, 0, 0)] = 1, // AOUTRANGE / AOUTRESOLUTION
            [(1328, 0, 0)] = 5,                    // SWENDSWITCHMAXIMUMH: 500 mm (TFC 100); minimum 0
        });

        /// <summary>The telegram data objects (receive 17-26, send 33-42, sub-index 4) of telegrams 0-3 start empty (PNU NULL).</summary>
        static Dictionary<(int, int, int), int> EmptyTelegrams(Dictionary<(int, int, int), int> d)
        {
            for (int t = 0; t < 4; t++)
                for (int i = 0; i < 10; i++) d[(17 + i, 4, t)] = d[(33 + i, 4, t)] = (int)ProfiBusPNU.NULL << 16;
            return d;
        }

        static int Word(string s) => (s[0] << 24) | (s[1] << 16) | (s[2] << 8) | s[3];

        // Measured values the library may only read, and raw limits (min, max) of a register
        static readonly HashSet<(int, int)> ReadOnly = new() { (STATUSWORD, 1), (SPEEDACTUAL, 0), (POSACTUAL, 0), (1100, 0) };
        static readonly Dictionary<(int, int), (int Min, int Max)> Limits = new() { [(73, 0)] = (0, 100000) }; // I2TTIME 0..10

        #endregion

        #region State

        readonly object locker = new object();
        Dictionary<(int Index, int Sub, int Slot), int> mem = Defaults();
        Dictionary<(int Index, int Sub, int Slot), int> flash;   // written by SAVE!
        Dictionary<(int Index, int Sub, int Slot), int> sdCard;  // written by the SD card command
        readonly DateTime started = DateTime.UtcNow;

        // Running move: interpolated from moveFrom to moveTo over MoveTime
        bool moving;
        long moveFrom, moveTo;
        DateTime moveStart;
        // Running referencing, ReferenceFahrtAktiv for ReferencingTime
        bool referencing;
        DateTime referencingStart;
        // Referencing to an end switch (methods ±17/±18) travels from refFrom to refTo along the rail
        int refFrom, refTo, railStart;   // railStart: POSACTUAL of the negative end switch
        // Firmware download: running from FWDS to FWDE/FWDC; the records received since FWDS, in order
        bool fwdRunning;
        readonly List<string> fwdRecords = new();
        // Jog (+1/-1), speed or torque mode: the axis runs at SPEEDACTUAL, integrated since lastTick
        int jog;
        DateTime lastTick = DateTime.UtcNow;
        // Running calibration (AUTOPARAM or IDENTCONTROL) for CalibrationTime
        bool autoParam, ident;
        DateTime calibrationStart;

        public TimeSpan MoveTime = TimeSpan.FromMilliseconds(400);
        public TimeSpan ReferencingTime = TimeSpan.FromMilliseconds(300);
        public TimeSpan CalibrationTime = TimeSpan.FromMilliseconds(300);
        public int Rail;                            // raw POSACTUAL between the end switches; 0: referencing does not travel
        public int StartTorque = 3277;              // torque mode: raw DREHMOMENTSOLLWERT (0.05 A) that sets the axis moving
        public string Typ = "STND";                 // TYP?, 4 chars
        public string HwConfig = "00000001";        // HWCFG?, 8 chars
        public string SoftwareVersion = "01.00.000"; // VERSSOFT?, 9 chars
        /// <summary>Optional trace of every request and its answer (null = no reply).</summary>
        public Action<string, string> Trace;
        /// <summary>Non-zero: every firmware record is refused with FWDERR and this code (5 hex digits).</summary>
        public int FirmwareError;
        /// <summary>Requests starting with one of these get an empty answer (UDP: the bare header, serial: a bare CR).</summary>
        public string[] EmptyAnswers = { };
        /// <summary>Registers (index, sub-index) whose writes are refused like those of a read-only register.</summary>
        public HashSet<(int Index, int Sub)> Refused = new();
        /// <summary>The parameter set INIT! (factory values) restarts from.</summary>
        public Dictionary<(int Index, int Sub, int Slot), int> FactoryValues = Defaults();
        /// <summary>The firmware records received since the last FWDS, in order (S0 record first).</summary>
        public List<string> FirmwareRecords { get { lock (locker) return new(fwdRecords); } }
        public int ReceiveTelegram = 1, SendTelegram = 1;  // telegrams the fieldbus master runs (DR:, DS:)

        readonly string address;
        Socket udp;
        SerialPort serial;
        volatile bool running;

        public int Port { get; private set; }

        #endregion

        public DeviceStandIn(string address = "127.0.0.1", int port = 8802)
        {
            this.address = address;
            Port = port;
            flash = new(mem);
        }

        #region Transports

        /// <summary>Listens on UDP at address:port (port 0 picks a free one, see Port).</summary>
        public void Start()
        {
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(new IPEndPoint(IPAddress.Parse(address), Port));
            Port = ((IPEndPoint)udp.LocalEndPoint).Port;
            running = true;
            new Thread(UdpLoop) { IsBackground = true, Name = "DeviceStandIn UDP" }.Start();
        }

        /// <summary>Answers on a serial line too, e.g. one end of a socat pty pair.</summary>
        public void StartSerial(string devicePath)
        {
            serial = new SerialPort(devicePath, 9600, Parity.None, 8, StopBits.One) { NewLine = "\r", ReadTimeout = 200 };
            serial.Open();
            running = true;
            new Thread(SerialLoop) { IsBackground = true, Name = "DeviceStandIn serial" }.Start();
        }

        void UdpLoop()
        {
            byte[] buf = new byte[4096];
            while (running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = udp.ReceiveFrom(buf, ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { break; }
                string request = Encoding.ASCII.GetString(buf, 0, n);
                string reply;
                if (request.Length < 20 || request.Substring(4, 3) != "MTX")
                {
                    // Unframed detection probe
                    if (request.TrimEnd('\r') != "BOOT?") continue;
                    reply = "APPLICATION\r";
                }
                else
                {
                    // Echo the 20-char header (sequence number) before the answer
                    string answer = Handle(request.Substring(20));
                    if (answer == null) continue;
                    reply = request.Substring(0, 20) + (answer.Length > 0 ? answer + "\r" : "");
                }
                try { udp.SendTo(Encoding.ASCII.GetBytes(reply), from); }
                catch (Exception) { }
            }
        }

        void SerialLoop()
        {
            while (running)
            {
                string request;
                try { request = serial.ReadLine(); }
                catch (TimeoutException) { continue; }
                catch (Exception) { break; }
                string answer = Handle(request);
                if (answer == null) continue;
                try
                {
                    serial.Write(answer + "\r");
                    // The new rate applies after the OK!
                    if (request.StartsWith("BAUD") && int.TryParse(request.Substring(4), out int baud)) serial.BaudRate = baud;
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            running = false;
            try { udp?.Close(); } catch { }
            try { serial?.Close(); } catch { }
        }

        #endregion

        #region Register access

        /// <summary>Raw register value; data registers of a pointer use the currently selected slot.</summary>
        public int this[int index, int sub = 0]
        {
            get { lock (locker) { Tick(); return Get(index, sub); } }
            set { lock (locker) { Set(index, sub, value); } }
        }

        /// <summary>Raw register value of an explicit slot of a pointer's data register.</summary>
        public int this[int index, int sub, int slot]
        {
            get { lock (locker) { return mem.GetValueOrDefault((index, sub, slot)); } }
            set { lock (locker) { mem[(index, sub, slot)] = value; } }
        }

        int Slot(int index, int sub) => PointerOf.TryGetValue(index | sub << 16, out int ptr) ? mem.GetValueOrDefault((ptr, 0, 0)) : 0;
        int Get(int index, int sub) => mem.GetValueOrDefault((index, sub, Slot(index, sub)));
        void Set(int index, int sub, int value) => mem[(index, sub, Slot(index, sub))] = value;
        int Status { get => Get(STATUSWORD, 1); set => Set(STATUSWORD, 1, value); }

        #endregion

        #region Dispatcher

        /// <summary>
        /// Answers one request (without header). Returns the answer without its CR, or null for
        /// commands that get no reply. New commands: add a case here; new reactions to a written
        /// register: add a case in AfterWrite.
        /// </summary>
        public string Handle(string request)
        {
            string answer = Answer(request.EndsWith("\r") ? request.Substring(0, request.Length - 1) : request);
            Trace?.Invoke(request, answer);
            return answer;
        }

        string Answer(string cmd)
        {
            lock (locker)
            {
                Tick();
                try
                {
                    if (EmptyAnswers.Any(cmd.StartsWith)) return "";
                    if (cmd.StartsWith("OR:") || cmd.StartsWith("ON:") || cmd.StartsWith("OX:")) return KORead(cmd);
                    if (cmd.StartsWith("OW:")) return KOWrite(cmd);
                    if (cmd.StartsWith("?")) return SDORead(cmd);
                    if (cmd.StartsWith("=")) return SDOWrite(cmd);
                    if (cmd.StartsWith("BAUD")) return "OK!";
                    if (cmd.StartsWith("FWD")) return Firmware(cmd);
                    switch (cmd)
                    {
                        case "BOOT?": return "APPLICATION";
                        case "TYP?": return "TYP:" + Typ;
                        case "HWCFG?": return "HWCFG:" + HwConfig;
                        case "VERSSOFT?": return "VERSSOFT:" + SoftwareVersion;
                        case "SAVE!": flash = new(mem); return "DONE.";
                        case "RESET!": Restart(flash); return null;
                        case "INIT!": flash = new(FactoryValues); Restart(flash); return null;
                        // Process data of the telegrams the fieldbus master runs: send (to it) and receive (from it)
                        case "DS:4:01": return cmd + ":" + Telegram('F', SendTelegram, 33);
                        case "DR:4:01": return cmd + ":" + Telegram('E', ReceiveTelegram, 17);
                    }
                }
                catch (Exception) { }
                // Unknown or malformed request
                return "ER:00040000";
            }
        }

        /// <summary>OR:[k:]NNNN -> NNNN:VVVVVVVV; ON/OX: the register's limits, if it has any.</summary>
        string KORead(string cmd)
        {
            string[] p = cmd.Split(':');
            string nr = p[p.Length - 1];
            int index = Convert.ToInt32(nr, 16);
            int sub = p.Length == 3 ? int.Parse(p[1]) : 0;
            bool limited = Limits.TryGetValue((index, sub), out var limit);
            if (cmd[1] == 'N') return limited ? string.Format("{0}:{1:X8}", nr, limit.Min) : "ER:00020000";
            if (cmd[1] == 'X') return limited ? string.Format("{0}:{1:X8}", nr, limit.Max) : "ER:00030000";
            return string.Format("{0}:{1:X8}", nr, Get(index, sub));
        }

        /// <summary>OW:[k:]NNNN:VVVVVVVV -> OK!, or ER: for a read-only register or a value outside its limits</summary>
        string KOWrite(string cmd)
        {
            string[] p = cmd.Split(':');
            int sub = p.Length == 4 ? int.Parse(p[1]) : 0;
            int index = Convert.ToInt32(p[p.Length - 2], 16);
            int value = (int)Convert.ToUInt32(p[p.Length - 1], 16);
            if (ReadOnly.Contains((index, sub)) || Refused.Contains((index, sub))) return "ER:00050000";
            if (Limits.TryGetValue((index, sub), out var limit) && (value < limit.Min || value > limit.Max)) return value < limit.Min ? "ER:00000002" : "ER:00000003";
            Set(index, sub, value);
            AfterWrite(index, sub, value);
            return "OK!";
        }

        /// <summary>?IIII[SS] -> =IIIISS:VVVVVVVV</summary>
        string SDORead(string cmd)
        {
            int index = Convert.ToInt32(cmd.Substring(1, 4), 16);
            int sub = cmd.Length > 5 ? Convert.ToInt32(cmd.Substring(5, 2), 16) : 0;
            return string.Format("={0:X4}{1:X2}:{2:X8}", index, sub, Get(index, sub));
        }

        /// <summary>=IIIISS:VV[VV[VVVV]] -> echo</summary>
        string SDOWrite(string cmd)
        {
            int index = Convert.ToInt32(cmd.Substring(1, 4), 16);
            int sub = Convert.ToInt32(cmd.Substring(5, 2), 16);
            int value = (int)Convert.ToUInt32(cmd.Substring(8), 16);
            Set(index, sub, value);
            AfterWrite(index, sub, value);
            return cmd;
        }

        /// <summary>FWDS: starts, FWDT:LLLL checks the record length, FWDE ends, FWDC cancels.</summary>
        string Firmware(string cmd)
        {
            if (cmd.StartsWith("FWDC")) { fwdRunning = false; return "OK!"; }
            if (FirmwareError != 0 && (cmd.StartsWith("FWDS:") || cmd.StartsWith("FWDT:"))) return string.Format("FWDERR:{0:X5}", FirmwareError);
            if (cmd.StartsWith("FWDS:")) { fwdRunning = true; fwdRecords.Clear(); fwdRecords.Add(cmd.Substring(5)); return "OK!"; }
            if (!fwdRunning) return "FWDERR:00001";
            if (cmd.StartsWith("FWDT:"))
            {
                if (Convert.ToInt32(cmd.Substring(5, 4), 16) != cmd.Length - 9) return "FWDERR:00002";
                fwdRecords.Add(cmd.Substring(9));
                return "OK!";
            }
            if (cmd.StartsWith("FWDE")) { fwdRunning = false; return "OK!"; }
            return "FWDERR:00003";
        }

        #endregion

        #region Reactions

        /// <summary>Reactions to a register the library wrote.</summary>
        void AfterWrite(int index, int sub, int value)
        {
            switch (index)
            {
                case REGLERFREIGABE when sub == 1:
                    DeviceCommand(value);
                    break;
                case CLEARERRORS:
                case CLEARWARNINGS:
                    Set(ERRORS_MAIN_1_32, 0, 0);
                    Set(ERRORS_MAIN_33_64, 0, 0);
                    Set(ERRORS_MAIN_65_96, 0, 0);
                    foreach (var key in mem.Keys.Where(k => k.Index == ERRORS_SUB_ERROR_0_9).ToList()) mem[key] = 0;
                    break;
                case SDCARDCOMMAND:
                    if (value == (int)SDCardCommand.SAVE_TO_SD) sdCard = new(mem);
                    else if (value == (int)SDCardCommand.LOAD_FROM_SD && sdCard != null) Restart(sdCard);
                    break;
                case AUTOPARAM when value != 0 || autoParam:     // 1/2: the power stage is on during the run; 0 aborts it
                    autoParam = value != 0;
                    calibrationStart = DateTime.UtcNow;
                    Status = autoParam ? Status | EndstufeAktiv | Reglerfreigabe : Status & ~(EndstufeAktiv | Reglerfreigabe);
                    break;
                case IDENTCONTROL when value != 0 || ident:  // 0x10 starts the identification run; 0 cancels it
                    ident = value != 0;
                    calibrationStart = DateTime.UtcNow;
                    Set(IDENTMOKSTATUS, 0, ident ? (int)IdentMOKStatus.IdentRunning : (int)IdentMOKError.UserCanceled);
                    break;
                case >= DIGITALOUTFUNCTIONS and <= DIGITALOUTFUNCTIONS + 4:
                    // One byte per output, function 12 switches it on: mirrored into DIGITALOUTPUTS
                    for (int i = 0; i < 4; i++)
                    {
                        int bit = 1 << ((index - DIGITALOUTFUNCTIONS) * 4 + i);
                        Set(DIGITALOUTPUTS, 0, ((value >> (8 * i)) & 0xFF) == 12 ? Get(DIGITALOUTPUTS, 0) | bit : Get(DIGITALOUTPUTS, 0) & ~bit);
                    }
                    break;
                case 904:   // PROFINETRECEIVE/SENDPNUPOINTER select a packed PNU; its length follows
                case 906:
                    Set(index + 1, 0, PnuLength(value));
                    break;
            }
        }

        /// <summary>The device command object (REGLERFREIGABE 16/1).</summary>
        void DeviceCommand(int value)
        {
            if (value == 1) Status |= EndstufeAktiv | Reglerfreigabe;
            else if (value == 2) { Stop(); Status &= ~(EndstufeAktiv | Reglerfreigabe); }
            else if ((value & 0xFFFF) == 0x21) StartMove(value >> 16);
            else if (value == 0x22) StartReferencing();
            else if (value == 0x23) Status |= ResetAktiv;                   // reversing
            else if (value == 39 || value == 40) jog = value == 39 ? 1 : -1;
            else if (value == 36 || value == 37 || value == 38) Stop();
        }

        /// <summary>Move to the target of position slot `slot` (needs the power stage).</summary>
        void StartMove(int slot)
        {
            if ((Status & EndstufeAktiv) == 0) return;
            // Target as 32.32 fixed point in ENDH/ENDL; POSACTUAL has 16 fraction bits
            long end = ((long)mem.GetValueOrDefault((POSITIONENDH, 0, slot)) << 32) | (uint)mem.GetValueOrDefault((POSITIONENDL, 0, slot));
            moveFrom = Get(POSACTUAL, 0);
            moveTo = end >> 16;
            moveStart = DateTime.UtcNow;
            moving = true;
            int speed = mem.GetValueOrDefault((POSITIONSPEED, 0, slot));
            if (speed == 0) speed = 24576;
            Set(SPEEDACTUAL, 0, moveTo < moveFrom ? -Math.Abs(speed) : Math.Abs(speed));
            Status &= ~IstPositionErreicht;
        }

        void StartReferencing()
        {
            if ((Status & EndstufeAktiv) == 0) return;
            referencing = true;
            referencingStart = DateTime.UtcNow;
            Status = (Status | ReferenceFahrtAktiv) & ~ReferenceIsValid;
            int method = Math.Abs(Get(574, 0));     // REFERENZMETHODE
            refFrom = Get(POSACTUAL, 0);
            refTo = Rail == 0 || (method != 17 && method != 18) ? refFrom : method == 17 ? railStart : railStart + Rail;
        }

        /// <summary>Stops a move where it is, or aborts referencing.</summary>
        void Stop()
        {
            moving = false;
            referencing = false;
            jog = 0;
            Set(SPEEDACTUAL, 0, 0);
            Status = (Status | IstPositionErreicht) & ~(ReferenceFahrtAktiv | ResetAktiv);
        }

        /// <summary>Advances time-driven state; runs before every request.</summary>
        void Tick()
        {
            DateTime now = DateTime.UtcNow;
            // Operating time in seconds
            Set(BETRIEBSDAUER, 0, 3600 + (int)(now - started).TotalSeconds);
            if (moving)
            {
                double f = (now - moveStart) / MoveTime;
                if (f >= 1)
                {
                    Set(POSACTUAL, 0, (int)moveTo);
                    Stop();
                }
                else Set(POSACTUAL, 0, (int)(moveFrom + (long)((moveTo - moveFrom) * f)));
            }
            // Travel to the switch in two thirds of the referencing time, then stay there
            if (referencing) Set(POSACTUAL, 0, refFrom + (int)((refTo - refFrom) * Math.Min(1, (now - referencingStart) / (ReferencingTime * 2 / 3))));
            if (referencing && now - referencingStart >= ReferencingTime)
            {
                referencing = false;
                // On a rail the switch position becomes OFFSETREFPOSH/L (32.32 fixed point like the position ends)
                int pos = Rail == 0 ? 0 : (int)((((long)Get(413, 0) << 32) | (uint)Get(414, 0)) >> 16);
                railStart += pos - refTo;
                Set(POSACTUAL, 0, pos);
                Status = (Status & ~ReferenceFahrtAktiv) | ReferenceIsValid;
            }
            if (autoParam && now - calibrationStart >= CalibrationTime)
            {
                autoParam = false;
                Status &= ~(EndstufeAktiv | Reglerfreigabe);
            }
            if (ident && now - calibrationStart >= CalibrationTime)
            {
                ident = false;
                Set(IDENTMOKSTATUS, 0, (int)IdentMOKStatus.IdentSuccess);
            }
            Status = (Status & EndstufeAktiv) != 0 ? Status | InControl : Status & ~InControl;
            if (!moving && (Status & EndstufeAktiv) != 0)
            {
                // Jog at the speed of tip slot 256 (+) / 257 (-); speed mode: the set speed has the
                // raw unit of SPEEDACTUAL; torque mode: a fixed speed once the torque passes StartTorque
                int torque = Get(DREHMOMENTSOLLWERT, 0), speed = Get(SPEEDACTUAL, 0);
                if (jog != 0) speed = jog * Math.Abs(mem.GetValueOrDefault((POSITIONSPEED, 0, jog > 0 ? 256 : 257), 24576));
                else if (Get(BETRIEBSART, 0) == 8) speed = Get(DREHZAHLSOLLWERT, 0);
                else if (Get(BETRIEBSART, 0) == 4) speed = Math.Abs(torque) >= StartTorque ? Math.Sign(torque) * 245760 : 0;
                Set(SPEEDACTUAL, 0, speed);
                // POSACTUAL counts 65536 per revolution, SPEEDACTUAL 245760 per revolution/s
                Set(POSACTUAL, 0, Get(POSACTUAL, 0) + (int)(speed * 65536L / 245760 * (now - lastTick).TotalSeconds));
            }
            lastTick = now;
        }

        /// <summary>Restart from a stored parameter set; the axis stays where it is, power off.</summary>
        void Restart(Dictionary<(int, int, int), int> stored)
        {
            int pos = Get(POSACTUAL, 0);
            mem = new(stored);
            moving = referencing = false;
            Set(POSACTUAL, 0, pos);
            Set(SPEEDACTUAL, 0, 0);
            Status = Betriebsbereit;
        }

        /// <summary>
        /// Raises error `number` (1..96) with sub-error bit `sub` (0..9): sets the error words and
        /// puts an entry (newest first) into the error buffer behind ERRORINDEX.
        /// </summary>
        public void RaiseError(int number, int sub = 0)
        {
            lock (locker)
            {
                Tick();
                int word = ERRORS_MAIN_1_32 + (number - 1) / 32;
                Set(word, 0, Get(word, 0) | (1 << ((number - 1) % 32)));
                mem[(ERRORS_SUB_ERROR_0_9, 0, number)] = mem.GetValueOrDefault((ERRORS_SUB_ERROR_0_9, 0, number)) | (1 << sub);
                for (int i = 31; i > 0; i--)
                    foreach (int reg in new[] { ERRORBUFFER_NR, ERRORBUFFER_INFO, ERRORBUFFER_TIME, 630 })
                        mem[(reg, 0, i)] = mem.GetValueOrDefault((reg, 0, i - 1));
                mem[(ERRORBUFFER_NR, 0, 0)] = (number << 24) | (sub << 16);
                mem[(ERRORBUFFER_INFO, 0, 0)] = 0;
                mem[(ERRORBUFFER_TIME, 0, 0)] = Get(BETRIEBSDAUER, 0);
                mem[(630, 0, 0)] = 0;
            }
        }

        /// <summary>
        /// Process data of telegram n: prefix and number, then the value of each slot's PNU
        /// (data objects firstSlot.., sub-index 4) as hex of the PNU's length, up to the first empty slot.
        /// </summary>
        string Telegram(char prefix, int n, int firstSlot)
        {
            var data = new StringBuilder().Append(prefix).Append(n);
            for (int i = 0; i < 10; i++)
            {
                int packed = mem.GetValueOrDefault((firstSlot + i, 4, n));
                if (packed >> 16 == (int)ProfiBusPNU.NULL) break;
                int length = PnuLength(packed);
                data.Append(((ulong)PnuValue(packed >> 16)).ToString("X16").Substring(16 - 2 * length));
            }
            return data.ToString();
        }

        /// <summary>Register behind a PNU in the process data; 0 for PNUs the stand-in does not keep.</summary>
        long PnuValue(int pnu) => (ProfiBusPNU)pnu switch
        {
            ProfiBusPNU.CONTROLWORD1 => Get(64, 4),          // PROFIBUSCONTROLWORD
            ProfiBusPNU.STATUSWORD1 => Get(STATUSWORD, 1),
            ProfiBusPNU.ACTUALPOSITION => Get(POSACTUAL, 0),
            ProfiBusPNU.ACTUALVELOCITY => Get(SPEEDACTUAL, 0),
            ProfiBusPNU.DIGITALINPUT => Get(1100, 0),        // DIGITALINPUTS
            _ => 0
        };

        /// <summary>Length in bytes of a packed PNU (PNU << 16 | sub-index << 8), from its data type.</summary>
        static int PnuLength(int packed) => (packed >> 16, (packed >> 8) & 0xFF) switch
        {
            (1002, _) or (1006, 0) or (1050, _) or (1500, _) or (2010, 0) => 1,
            (1000, _) or (1003, _) or (1004, _) or (1600, _) or (918, _) or (963, _) or (964, _) or (967, _) or (968, _) or (971, _) or (2010, 1) => 2,
            (2000, _) => 8,
            _ => 4
        };

        #endregion
    }
}
