/*
 * Holds the shared state of the controller class: the events it raises, the public properties that
 * mostly read buffered communication-object values under a lock, the private timing fields, caches
 * and lockers, and a table of ProfiBus parameter descriptions. DataLocker guards most buffered
 * data, and ComStatusLocker guards the connection status. Several setters update a cached field
 * and then raise ConnectStatusChanged, MovementStatusChanged or PositionCachePercentageChanged,
 * some only when the value differs. The public constructor runs its setup in a fixed order:
 * logging and translation, the language list and selection, the connection, data files,
 * communication objects with their limits and defaults, the script engine, and the worker thread
 * last.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;
using item.Translation;
using item.Logger;
using LogLib;
using item.ControllerCore.ScriptEngine;

namespace item.ControllerCore {
    /// <summary>
    /// This class IS THE STANDART Controller Interface.
    /// To access the Controller just Create an instance of this class and acess its methodes and properties.
    /// Fire and Forget System.
    /// In general every myController.[xxxx]=[newValue] is changing the value to the object. every read accesses the buffer of the Controller Class
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable { 

            #region Event declaration
            /// <summary>
            /// Every event passes this instance as its first argument, so one handler can serve
            /// several controllers. Of these events, this part raises only ConnectStatusChanged,
            /// MovementStatusChanged and PositionCachePercentageChanged.
            /// </summary>
            public event Action<ControllerCore, ComObjectValue> RegisterChanged;
            public event Action<ControllerCore, ComObjectValue, uint, ComObjectType> ArrayRegisterChanged;
            public event Action<ControllerCore, ComObjectValue> RegisterUnitChanged;

            public event Action<ControllerCore, List<SubscriptionDataPoint>> DataHistoryChanged;
            
            public event Action<ControllerCore, MotorData> MotorChanged;
            public event Action<ControllerCore, LinearUnitData> LMUChanged;
            public event Action<ControllerCore, GearboxUnitData> GearboxChanged;
            public event Action<ControllerCore, TempSensorData> TempSensorChanged;
            public event Action<ControllerCore, LimitSwitchData> LimitSwitchChanged;
            public event Action<ControllerCore, ControllerData> ControllerChanged;

            /// <summary>
            /// Raised by the ComStatus setter on every assignment, including one that stores the
            /// value already held.
            /// </summary>
            public event Action<ControllerCore> ConnectStatusChanged;
            /// <summary>
            /// Raised by both the MovementStatus and MovementMode setters, so a handler cannot tell
            /// from the event alone which of the two changed.
            /// </summary>
            public event Action<ControllerCore> MovementStatusChanged;
            public event Action<ControllerCore> Connected;
            public event Action<ControllerCore> Disconnected;
            public event Action<ControllerCore, List<String>> ErrorsReported;
            public event Action<ControllerCore, LogMessageEventArgs> LogMessage;
            public event Action<ControllerCore, TelegramPackage> TelegramDataSend;

            public event Action<ControllerCore, TelegramStructure> TelegramStructureChanged;

            public event Action<ControllerCore, ILMUStatusEventArgs> StatusChanged;

            public event Action<ControllerCore, ScriptSignal> ScriptSignal;
            public event Action<ControllerCore, LogMessageEventArgs> LogScriptOutput;

            /// <summary>
            /// Raised by the PositionCachePercentage setter only when the new percentage differs
            /// from the stored one, and carries the new value.
            /// </summary>
            public event Action<ControllerCore,int> PositionCachePercentageChanged;
            public event Action<ControllerCore, PositionInfo> PositionChanged;

        #endregion

        #region Feld

            /// <summary>
            /// Backing field for ComStatus. It starts as OFFLINE, so IsConnected is false until
            /// something assigns CONNECTED.
            /// </summary>
            private volatile ComStatus _ComStatus = ComStatus.OFFLINE; 

            public List<LanguageModel> Languages { get; private set; }
            /// <summary>
            /// The getter and setter both take ComStatusLocker, which keeps this status apart from
            /// DataLocker.
            /// </summary>
            public ComStatus ComStatus { 
                get { lock(ComStatusLocker) { return _ComStatus; } }
                private set {
                    lock (ComStatusLocker) {
                        if (_ComStatus != value) {
                            _ComStatus = value;
                        }
                    }
                    // Raised after the lock is released and outside the inequality check, so it
                    // fires on every assignment.
                    ConnectStatusChanged?.Invoke(this);
                } 
            }
            private ConnectionURL _ConnectInfo = new ConnectionURL();
            /// <summary>
            /// The lock covers only the swap of the reference; a caller that gets the object keeps
            /// the same instance this class holds.
            /// </summary>
            public ConnectionURL ConnectInfo { get { lock (DataLocker) { return _ConnectInfo; } } private set { lock (DataLocker) { _ConnectInfo = value; } } }
            /// <summary>
            /// Both this property and IdentMOKError read the same IDENTMOKSTATUS word. This one
            /// keeps the low byte, so a word of 0x1234 gives a status of 0x34.
            /// </summary>
            public IdentMOKStatus IdentMOKStatus {
                get {
                    lock (DataLocker) {
                        int word = GetComObjectValue<Int32>(ComObjectType.IDENTMOKSTATUS);
                        return (IdentMOKStatus)(word & 0x00FF);
                    }
                }
                private set { } 
            }
            /// <summary>
            /// Keeps the high byte in place without shifting it down, so the same word 0x1234 gives
            /// an error value of 0x1200. Enum members must therefore be defined at those unshifted
            /// positions.
            /// </summary>
            public IdentMOKError IdentMOKError {
                get {
                    lock (DataLocker) {
                        int word = GetComObjectValue<Int32>(ComObjectType.IDENTMOKSTATUS);
                        return (IdentMOKError)(word & 0xFF00);
                    }
                }
                private set { }
            }
            public MovementStatus MovementStatus {
                get {
                    lock (DataLocker) {
                        return _MovementStatus;
                    }
                }
                // The backing field is always overwritten. The change check compares against
                // CurrentState, so the events fire only when the snapshot sent with StatusChanged
                // actually differs.
                private set {
                    lock (DataLocker) {
                        _MovementStatus = value;
                        if (CurrentState.MovementStatus != value) {
                            CurrentState.MovementStatus = value;
                            // Both events are raised while DataLocker is still held, so handlers
                            // run on the setting thread inside the lock.
                            MovementStatusChanged?.Invoke(this);
                            SendStatusChangedEvent();
                        }
                    }
                } 
            }

            public MovementMode MovementMode {
                get {
                    lock (DataLocker) {
                        return _MovementMode;
                    }
                }
                // Follows the same pattern as MovementStatus: it stores the mode, and only a
                // difference from CurrentState updates the snapshot and raises
                // MovementStatusChanged and the status event.
                private set {
                    lock (DataLocker) {
                        _MovementMode = value;
                        if (CurrentState.MovementMode != value) {
                            CurrentState.MovementMode = value;
                            MovementStatusChanged?.Invoke(this);
                            SendStatusChangedEvent();
                        }
                    }
                } 
            }
            /// <summary>
            /// Converts the raw UInt32 status word straight into StatusWord flags without any
            /// masking.
            /// </summary>
            public StatusWord ILMUStatus { get { lock (DataLocker) { return (StatusWord)(Get(ComObjectType.STATUSWORD).GetValue<UInt32>(-1)); } } private set { } }
            public UInt32 SerialNumber { get { lock (DataLocker) { return Get(ComObjectType.SERIALNUMBER).GetValue<UInt32>(-1); } } private set { } }
            /// <summary>
            /// Loaded lazily: when the connection's cached type string is null, empty or
            /// whitespace, it asks the connection to fetch it and then returns whatever the
            /// connection now holds. These three properties take no lock and rely on Connection
            /// having been assigned in the constructor.
            /// </summary>
            public String ControllerType { get { if (String.IsNullOrWhiteSpace(Connection.ARSType)) { Connection.GetARSType(); } return Connection.ARSType; } private set { } }
            public String ControllerHardware { get { if (String.IsNullOrWhiteSpace(Connection.HWConfig)) { Connection.GetHWConfig(); } return Connection.HWConfig; } private set { } }
            public String ControllerSoftwareVersion { get { if (String.IsNullOrWhiteSpace(Connection.ARSVersion)) { Connection.GetSWVersion(); } return Connection.ARSVersion; } private set { } }
            /// <summary>
            /// The setter caches the name and writes it to the controller in one DataLocker
            /// section. The getter returns the cached value and does not read the name back from
            /// the device.
            /// </summary>
            public String Name {
                set {
                    lock (DataLocker) {
                        _Name = value;
                        WriteILMUIdentification(value);
                    }
                }
                get {
                    lock (DataLocker) {
                        return _Name;
                    }
                }
            }
            public BetriebsArt BetriebsArt { get { lock (DataLocker) { return (BetriebsArt)(GetComObjectValue<uint>(ComObjectType.BETRIEBSART)); } } private set { } }
            /// <summary>
            /// Reads through ComStatus, so it takes ComStatusLocker rather than DataLocker.
            /// </summary>
            public Boolean IsConnected { get { return ComStatus == ComStatus.CONNECTED; } private set { } }
            /// <summary>
            /// True exactly when the current error list holds at least one entry, whatever those
            /// entries contain.
            /// </summary>
            public Boolean HasError { 
                get { 
                    lock (DataLocker) { 
                        return (_CurrentErrorCodes.Count > 0); 
                    } 
                } 
                private set { } 
            }
            private List<String> _CurrentErrorCodes = new List<String>();
            /// <summary>
            /// The lock guards only the read of the reference. The caller receives the same list
            /// instance that HasError counts.
            /// </summary>
            public List<String> CurrentErrorCodes { get { lock (DataLocker) { return _CurrentErrorCodes; } } private set { lock (DataLocker) { _CurrentErrorCodes = value; } } }

            /// <summary>
            /// Default value for the public read interval, which callers may change at any time
            /// under DataLocker.
            /// </summary>
            private double _AlwaysReadInterval = 50;
            public Double AlwaysReadInterval { get { lock (DataLocker) { return _AlwaysReadInterval; } } set { lock (DataLocker) { _AlwaysReadInterval = value; } } }

            private int _PositionCachePercentage = 0;
            /// <summary>
            /// Unlike the other properties, this one is accessed without a lock, and the event
            /// fires only on a real change. Setting 40 twice raises one event, not two.
            /// </summary>
            public int PositionCachePercentage {
                get {
                    return _PositionCachePercentage;
                }
                private set {
                    if(value != _PositionCachePercentage) {
                        _PositionCachePercentage = value;
                        PositionCachePercentageChanged?.Invoke(this, _PositionCachePercentage);
                    }
                }
            }
        #endregion
        #region local Feld
            private LanguageModel SelectedLanguage { get; set; }
            /// <summary>
            /// These service defaults are replaced by the constructor arguments. Note that the
            /// field's logging default lacks Debug, while the constructor's default includes it.
            /// </summary>
            private ControllerCoreMode ServiceMode = ControllerCoreMode.JustWatching_ReadOnly;
            private Boolean ServiceLoadAllComObjects = true;
            private LoggingMode ServiceLoggingMode = (LoggingMode.Info | LoggingMode.Success | LoggingMode.Warn);
            /// <summary>
            /// These three flags are volatile so that writes from one thread become visible to a
            /// thread polling them without taking a lock.
            /// </summary>
            private volatile Boolean StopThread = false;
            private volatile MessfahrtStep MessfahrtState = MessfahrtStep.None;
            private volatile Boolean AbortMessfahrt = false;
            /// <summary>
            /// Timing and cache settings that are fixed at field initialisation and have no public
            /// setter in this part.
            /// </summary>
            private int UpdateDrehmomentInterval = 500;
            private double UpdateMovementInterval = 100;
            private int UpdateConnectionInterval = 500;
            private double SubscriptionInterval = 10;
            private double CacheValidIntervalInMins = 5;
            private int IdleWorkInterval = 5;
            private Random rand = new Random();
            private int ConnectionAttempts = 0;
            private int ReadErrors = 0;
            /// <summary>
            /// A list of communication object types with no lock of its own.
            /// </summary>
            private List<ComObjectType> UpdateBacklog = new List<ComObjectType>();

            /// <summary>
            /// Internal, so other classes in the assembly can lock on the same object as this class
            /// when reading or writing buffered data.
            /// </summary>
            internal Object DataLocker = new Object();
            internal object ComStatusLocker = new object();
            object PointerAccessLocker = new object();

            /// <summary>
            /// This snapshot is what the MovementStatus and MovementMode setters compare against
            /// and update before SendStatusChangedEvent.
            /// </summary>
            private ILMUStatusEventArgs CurrentState = new ILMUStatusEventArgs();
            /// <summary>
            /// The cached data objects for the individual components are created empty at
            /// construction.
            /// </summary>
            private MotorData CurrentMotor = new MotorData();
            private LinearUnitData CurrentILMU = new LinearUnitData();
            private TempSensorData CurrentTempSensor = new TempSensorData();
            private GearboxUnitData CurrentGearbox = new GearboxUnitData();
            private LimitSwitchData CurrentLimitSwitch = new LimitSwitchData();
            private ControllerData CurrentController = new ControllerData();
            /// <summary>
            /// Starts at 100. The setter throws on NaN or an exact zero, but accepts negative
            /// values and infinities.
            /// </summary>
            private double totalFeedConstant = 100d;
            internal double TotalFeedConstant { 
                get => totalFeedConstant; 
                set {

                    if (Double.IsNaN(value)) {
                        throw new Exception($"TotalFeedConstant was assigned a NaN");
                    }

                    if (value == 0) {
                        throw new Exception($"TotalFeedConstant was assigned 0");
                    }

                    totalFeedConstant = value;
                } 
            }

            private double torqueConstant = 100d;
            /// <summary>
            /// Applies the same guard as TotalFeedConstant: NaN and 0 throw a plain Exception
            /// naming the property, and any other value is stored as given.
            /// </summary>
            internal double TorqueConstant { 
                get => torqueConstant; 
                set {

                    if (Double.IsNaN(value)) {
                        throw new Exception($"TorqueConstant was assigned a NaN");
                    }
                    if(value == 0) {
                        throw new Exception($"TorqueConstant was assigned 0");
                    }

                    torqueConstant = value;
                } 
            }

            private double canFeedConstant = 100d;
            /// <summary>
            /// Guarded the same way, starting at 100. Because the check is an exact comparison with
            /// 0, a tiny value such as 1e-300 is accepted.
            /// </summary>
            internal double CANFeedConstant {
                get => canFeedConstant;
                set {
                    
                    if (Double.IsNaN(value)) {
                        throw new Exception($"CANFeedConstant was assigned a NaN");
                    }
                    if (value == 0) {
                        throw new Exception($"CANFeedConstant was assigned 0");
                    }

                    canFeedConstant = value;
                }
            }

            private double profibusFeedConstant = 100d;
            /// <summary>
            /// Follows the same NaN and zero guard and the same default of 100 as the other three
            /// constants.
            /// </summary>
            internal double ProfibusFeedConstant {
                get => profibusFeedConstant;
                set {

                    if (Double.IsNaN(value)) {
                        throw new Exception($"ProfibusFeedConstant was assigned a NaN");
                    }
                    if (value == 0) {
                        throw new Exception($"ProfibusFeedConstant was assigned 0");
                    }

                    profibusFeedConstant = value;
                }
            }


            /// <summary>
            /// The map from communication object types to their objects, filled during
            /// construction. Get and the property getters above read through it.
            /// </summary>
            private Dictionary<ComObjectType, ComObject> ComObjects = new Dictionary<ComObjectType, ComObject>();
            private Dictionary<int, PositionInfo> PositionData = new Dictionary<int, PositionInfo>();
            private Dictionary<int, PositionInfo> PositionDataBackup = new Dictionary<int, PositionInfo>();
            private UInt32 BackupControllerSerial = 0;
            private UInt32 LastConnectedControllerSerial = 0;
            
            /// <summary>
            /// Subscription bookkeeping, with its own SubscriptionLocker that is separate from
            /// DataLocker.
            /// </summary>
            private Dictionary<ComObjectType, SubscriptionRequest> SubscribedComObjects = new Dictionary<ComObjectType, SubscriptionRequest>();
            private List<ComObjectType> SubscribedComObjectQueue = new List<ComObjectType>();
            private int NextUpdatedSubscribedComObject = 0;
            private System.Object SubscriptionLocker = new System.Object();
            private Boolean SubscribedToTelegram = false;
            private int DownloadLineCnt = 0;
            private Boolean VerticalDirection = false;
            private Boolean DownloadCancelled = false;
            private Boolean MovementActive = false;
            /// <summary>
            /// Fixed starting values with no public setter in this part.
            /// </summary>
            private double MaxAnfahrmoment = 1d;
            private double AnfahrmomentAccel = 0.02d;


            private List<PNUDescription> PossiblePNUs = new List<PNUDescription>(); 


            private Boolean DisableBusSystemsAfterReset = false;
            private int LastCachedPositionIndex = -1;
            private int CacheReads = 0;

            /// <summary>
            /// Keyed by ProfiBus telegram type, which allows at most one cached structure per
            /// telegram type.
            /// </summary>
            private Dictionary<ProfiBusTelegramType, TelegramStructure> CachedTelegramStructure = new Dictionary<ProfiBusTelegramType, TelegramStructure>();

            // (Re)Detection
            private ComDeviceType LastTriedDevice = ComDeviceType.AUTO;

            /// <summary>
            /// A separate lock for the detection state that follows, so detection does not contend
            /// with DataLocker.
            /// </summary>
            private Object DetectionLocker = new Object();
            private List<ConnectionURL> RespondingUDPEndpoints = new List<ConnectionURL>();

            private Boolean IsDisposed = false;

            /// <summary>
            /// Keys join a number and the entry's SubIndex with a dot; for example, "1001.3" holds
            /// SubIndex 3. Entries sharing the part before the dot use the same ProfiBusPNU value
            /// with different subindexes, and IsReadOnly marks the parameters that are only read.
            /// </summary>
            private Dictionary<String, PNUDescription> PNUList = new Dictionary<String, PNUDescription>() {
                { "1000.0", new PNUDescription() { PNU = ProfiBusPNU.POSITIONSET, SubIndex = 0, DisplayName = "PositionSet", Type = typeof(UInt16), IsReadOnly = false } },
                { "1001.0", new PNUDescription() { PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 0, DisplayName = "TargetPosition", Type = typeof(Int32), IsReadOnly = false } },
                { "1001.1", new PNUDescription() { PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 1, DisplayName = "ProfileVelocity", Type = typeof(Int32), IsReadOnly = false } },
                { "1001.2", new PNUDescription() { PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 2, DisplayName = "EndVelocity", Type = typeof(Int32), IsReadOnly = false } },
                { "1001.3", new PNUDescription() { PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 3, DisplayName = "AccelerationPositioning", Type = typeof(UInt32), IsReadOnly = false } },
                { "1001.4", new PNUDescription() { PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 4, DisplayName = "DecelerationPositioning", Type = typeof(UInt32), IsReadOnly = false } },
                { "1001.5", new PNUDescription() { PNU = ProfiBusPNU.POSITIONDATA, SubIndex = 5, DisplayName = "AllAccelerationPositioning", Type = typeof(UInt32), IsReadOnly = false } },
                { "1002.0", new PNUDescription() { PNU = ProfiBusPNU.STARTSET, SubIndex = 0, DisplayName = "StartSetNumber", Type = typeof(Byte), IsReadOnly = false } },
                { "1003.0", new PNUDescription() { PNU = ProfiBusPNU.POSITIONINGPROFILE, SubIndex = 0, DisplayName = "PositionProfileType", Type = typeof(Int16), IsReadOnly = false } },
                { "1004.0", new PNUDescription() { PNU = ProfiBusPNU.OVERRIDEFACTOR, SubIndex = 0, DisplayName = "OverrideFactor", Type = typeof(UInt16), IsReadOnly = false } },
                { "1005.0", new PNUDescription() { PNU = ProfiBusPNU.SWPOSITIONLIMITS, SubIndex = 0, DisplayName = "LowerSWLimitSwitch", Type = typeof(Int32), IsReadOnly = false } },
                { "1005.1", new PNUDescription() { PNU = ProfiBusPNU.SWPOSITIONLIMITS, SubIndex = 1, DisplayName = "UpperSWLimitSwitch", Type = typeof(Int32), IsReadOnly = false } },
                { "1006.0", new PNUDescription() { PNU = ProfiBusPNU.ROTARYAXIS, SubIndex = 0, DisplayName = "RotaryAxisModus", Type = typeof(Byte), IsReadOnly = false } },
                { "1006.1", new PNUDescription() { PNU = ProfiBusPNU.ROTARYAXIS, SubIndex = 1, DisplayName = "LowerRotaryLimit", Type = typeof(Int32), IsReadOnly = false } },
                { "1006.2", new PNUDescription() { PNU = ProfiBusPNU.ROTARYAXIS, SubIndex = 2, DisplayName = "UpperRotaryLimit", Type = typeof(Int32), IsReadOnly = false } },
                { "1050.0", new PNUDescription() { PNU = ProfiBusPNU.HOMINGMETHOD, SubIndex = 0, DisplayName = "HomingMethod", Type = typeof(SByte), IsReadOnly = false } },
                { "1051.0", new PNUDescription() { PNU = ProfiBusPNU.HOMEOFFSET, SubIndex = 0, DisplayName = "HomeOffset", Type = typeof(Int32), IsReadOnly = false } },
                { "1060.0", new PNUDescription() { PNU = ProfiBusPNU.THREADSPEED, SubIndex = 0, DisplayName = "ThreadSpeed", Type = typeof(Int32), IsReadOnly = false } },
                { "1270.2", new PNUDescription() { PNU = ProfiBusPNU.POSITIONINGPARAMETERS, SubIndex = 2, DisplayName = "PositionErrorTolerance", Type = typeof(UInt32), IsReadOnly = false } },
                { "1271.0", new PNUDescription() { PNU = ProfiBusPNU.POSITIONWINDOW, SubIndex = 0, DisplayName = "TargetWindow", Type = typeof(UInt32), IsReadOnly = false } },
                { "1272.0", new PNUDescription() { PNU = ProfiBusPNU.FOLLOWINGERROR, SubIndex = 0, DisplayName = "FollowingErrorWindow", Type = typeof(UInt32), IsReadOnly = false } },
                { "1273.0", new PNUDescription() { PNU = ProfiBusPNU.POSITIONINGERROR, SubIndex = 0, DisplayName = "PositionErrorLimit", Type = typeof(UInt32), IsReadOnly = false } },
                { "1010.0", new PNUDescription() { PNU = ProfiBusPNU.TARGETVELOCITY, SubIndex = 0, DisplayName = "TargetVelocity", Type = typeof(Int32), IsReadOnly = false } },
                { "1011.0", new PNUDescription() { PNU = ProfiBusPNU.VELOCITYCONTROLACCEL, SubIndex = 0, DisplayName = "AccelerationVelocityControl", Type = typeof(UInt32), IsReadOnly = false } },
                { "1011.1", new PNUDescription() { PNU = ProfiBusPNU.VELOCITYCONTROLACCEL, SubIndex = 1, DisplayName = "DecelerationVelocityControl", Type = typeof(UInt32), IsReadOnly = false } },
                { "1011.2", new PNUDescription() { PNU = ProfiBusPNU.VELOCITYCONTROLACCEL, SubIndex = 2, DisplayName = "AllAccelerationsVelocityControl", Type = typeof(UInt32), IsReadOnly = false } },
                { "1040.0", new PNUDescription() { PNU = ProfiBusPNU.JOGGING, SubIndex = 0, DisplayName = "SymmetricalJoggingVelocity", Type = typeof(Int32), IsReadOnly = false } },
                { "1040.1", new PNUDescription() { PNU = ProfiBusPNU.JOGGING, SubIndex = 1, DisplayName = "SymmetricalJoggingAccelerations", Type = typeof(UInt32), IsReadOnly = false } },
                { "1041.0", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 0, DisplayName = "JoggingVelocityPositive", Type = typeof(Int32), IsReadOnly = false } },
                { "1041.1", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 1, DisplayName = "JoggingAccelerationPositive", Type = typeof(UInt32), IsReadOnly = false } },
                { "1041.2", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 2, DisplayName = "JoggingDecelerationPositive", Type = typeof(UInt32), IsReadOnly = false } },
                { "1041.3", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGPOSITIVE, SubIndex = 3, DisplayName = "SymmetricalJoggingAccelerationsPositive", Type = typeof(UInt32), IsReadOnly = false } },
                { "1042.0", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 0, DisplayName = "JoggingVelocityNegative", Type = typeof(Int32), IsReadOnly = false } },
                { "1042.1", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 1, DisplayName = "JoggingAccelerationNegative", Type = typeof(UInt32), IsReadOnly = false } },
                { "1042.2", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 2, DisplayName = "JoggingDecelerationNegative", Type = typeof(UInt32), IsReadOnly = false } },
                { "1042.3", new PNUDescription() { PNU = ProfiBusPNU.JOGGINGNEGATIVE, SubIndex = 3, DisplayName = "SymmetricalJoggingAccelerationsNegative", Type = typeof(UInt32), IsReadOnly = false } },
                { "1100.0", new PNUDescription() { PNU = ProfiBusPNU.ACTUALPOSITION, SubIndex = 0, DisplayName = "PositionActualValue", Type = typeof(Int32), IsReadOnly = true } },
                { "1101.0", new PNUDescription() { PNU = ProfiBusPNU.ACTUALVELOCITY, SubIndex = 0, DisplayName = "VelocityActualValue", Type = typeof(Int32), IsReadOnly = true } },
                { "1102.0", new PNUDescription() { PNU = ProfiBusPNU.ACTUALCURRENT, SubIndex = 0, DisplayName = "CurrentActualValue", Type = typeof(Int32), IsReadOnly = true } },
                { "1110.0", new PNUDescription() { PNU = ProfiBusPNU.SAMPLEPOSITIONS, SubIndex = 0, DisplayName = "SamplingPositionRisingEdge", Type = typeof(Int32), IsReadOnly = true } },
                { "1110.1", new PNUDescription() { PNU = ProfiBusPNU.SAMPLEPOSITIONS, SubIndex = 1, DisplayName = "SamplingPositionFallingEdge", Type = typeof(Int32), IsReadOnly = true } },
                { "1141.0", new PNUDescription() { PNU = ProfiBusPNU.DIGITALINPUT, SubIndex = 0, DisplayName = "DigitalInputs", Type = typeof(UInt32), IsReadOnly = true } },
                { "2000.0", new PNUDescription() { PNU = ProfiBusPNU.PKWACCESS, SubIndex = 0, DisplayName = "PKWAccess", Type = typeof(UInt64), IsReadOnly = false } },
                { "2010.0", new PNUDescription() { PNU = ProfiBusPNU.PLACEHOLDER, SubIndex = 0, DisplayName = "Placeholder8bit", Type = typeof(SByte), IsReadOnly = false } },
                { "2010.1", new PNUDescription() { PNU = ProfiBusPNU.PLACEHOLDER, SubIndex = 1, DisplayName = "Placeholder16bit", Type = typeof(UInt16), IsReadOnly = false } },
                { "2010.2", new PNUDescription() { PNU = ProfiBusPNU.PLACEHOLDER, SubIndex = 2, DisplayName = "Placeholder32bit", Type = typeof(UInt32), IsReadOnly = false } },
                { "2011.0", new PNUDescription() { PNU = ProfiBusPNU.NULL, SubIndex = 0, DisplayName = "Empty", Type = typeof(UInt32), IsReadOnly = false } },
                { "1600.0", new PNUDescription() { PNU = ProfiBusPNU.LASTERROR, SubIndex = 0, DisplayName = "LastErrorCode", Type = typeof(UInt16), IsReadOnly = true } },
                { "1510.0", new PNUDescription() { PNU = ProfiBusPNU.CAMCONTROL, SubIndex = 0, DisplayName = "ControlCAMDisks", Type = typeof(UInt32), IsReadOnly = false } },
                { "1510.1", new PNUDescription() { PNU = ProfiBusPNU.CAMCONTROL, SubIndex = 1, DisplayName = "ControlAxisErrorCompensation", Type = typeof(UInt32), IsReadOnly = false } },
                { "1500.0", new PNUDescription() { PNU = ProfiBusPNU.OPERATINGMODE, SubIndex = 0, DisplayName = "OperatingMode", Type = typeof(Byte), IsReadOnly = true } },
                { "918.0", new PNUDescription() { PNU = ProfiBusPNU.NODEADDRESS, SubIndex = 0, DisplayName = "NodeAdress", Type = typeof(UInt16), IsReadOnly = true } },
                { "963.0", new PNUDescription() { PNU = ProfiBusPNU.BAUDRATE, SubIndex = 0, DisplayName = "ActualBaudRate", Type = typeof(UInt16), IsReadOnly = true } },
                { "964.0", new PNUDescription() { PNU = ProfiBusPNU.DEVICEID, SubIndex = 0, DisplayName = "Manufacturer", Type = typeof(UInt16), IsReadOnly = true } },
                { "964.1", new PNUDescription() { PNU = ProfiBusPNU.DEVICEID, SubIndex = 1, DisplayName = "DeviceType", Type = typeof(UInt16), IsReadOnly = true } },
                { "964.2", new PNUDescription() { PNU = ProfiBusPNU.DEVICEID, SubIndex = 2, DisplayName = "DeviceVersion", Type = typeof(UInt16), IsReadOnly = true } },
                { "964.3", new PNUDescription() { PNU = ProfiBusPNU.DEVICEID, SubIndex = 3, DisplayName = "FirmwareYear", Type = typeof(UInt16), IsReadOnly = true } },
                { "964.4", new PNUDescription() { PNU = ProfiBusPNU.DEVICEID, SubIndex = 4, DisplayName = "FirmwareDayMonth", Type = typeof(UInt16), IsReadOnly = true } },
                { "971.0", new PNUDescription() { PNU = ProfiBusPNU.SAVEDATA, SubIndex = 0, DisplayName = "SaveData", Type = typeof(UInt16), IsReadOnly = false } },
                { "967.0", new PNUDescription() { PNU = ProfiBusPNU.CONTROLWORD1, SubIndex = 0, DisplayName = "ControlWord1", Type = typeof(UInt16), IsReadOnly = false } },
                { "968.0", new PNUDescription() { PNU = ProfiBusPNU.STATUSWORD1, SubIndex = 0, DisplayName = "StatusWord1", Type = typeof(UInt16), IsReadOnly = true } }
            };

        #endregion

        #region Section Initialisation
            /// <param name="Mode">Define the Minimum Allowed Operation Mode, use Operation Mode bitwise to deacticate advanced modes. Default=JustWatching_ReadOnly</param>
        /// <param name="Logging">Define the Level of Logging Output. Default=Debug | Info | Success | Warn </param>
            /// <param name="LoadAll">Define if Controller should capsuled all possible Parameters for its use. Recommanded=false</param>
            /// <param name="SetLanguage">Language code used for the initial language selection. Default=EN</param>
            public ControllerCore(ControllerCoreMode Mode = ControllerCoreMode.JustWatching_ReadOnly,LoggingMode Logging= LoggingMode.Debug | LoggingMode.Info | LoggingMode.Success | LoggingMode.Warn, Boolean LoadAll = false, String SetLanguage = "EN")
        {
            // The three service fields are replaced by the arguments before any other setup runs.
            ServiceMode = Mode;
            ServiceLoggingMode = Logging;
            ServiceLoadAllComObjects = LoadAll;
            // Logging and translation are started before the language list is built and a language
            // is selected.
            Log.Initialize();
            TranslationEngine.Initialize();
            Languages = new List<LanguageModel>() { new LanguageModel("de"), new LanguageModel("en"), new LanguageModel("fr"), new LanguageModel("es"), new LanguageModel("it"), new LanguageModel("pl") };
            InitializeSelectedLanguage(SetLanguage);
            // The connection receives this instance. It is created before the data files and the
            // lazy properties that call Connection.
            Connection = new ParametrierConnection(this);
            LoadProductDataFile("obraVelList.xml");
            ReadCustomHardwareFiles();
            
            // The communication objects must exist before the Get calls below; the
            // null-conditional calls simply skip any type that Get returns as null.
            AddComObjects();
            LoadDefaultMinMaxValue();

            // Sets value ranges for individual objects; for example, each decimals setting is
            // bounded between -6 and 0.
            Get(ComObjectType.CANANTRIEB)?.SetMinMax(1, 1000);
            Get(ComObjectType.CANABTRIEB)?.SetMinMax(1, 1000);
            Get(ComObjectType.CANPOSDECIMALS)?.SetMinMax(-6, 0);
            Get(ComObjectType.CANSPEEDDECIMALS)?.SetMinMax(-6, 0);
            Get(ComObjectType.CANACCELDECIMALS)?.SetMinMax(-6, 0);
            // Seeds starting values for speed, acceleration, torque and speed limit locally before
            // the worker starts.
            Get(ComObjectType.DREHZAHL)?.SetValue(100.0d, false);
            Get(ComObjectType.DREHZAHLACCEL)?.SetValue(1000.0d, false);
            Get(ComObjectType.DREHMOMENT)?.SetValue(0.5d, false);
            Get(ComObjectType.DREHZAHLGRENZE)?.SetValue(100.0d, false);
           
            Get(ComObjectType.MOTIONTYPE)?.SetValue(1U, false); // Save Default Value of 1 to avoid exceptions

            // The script engine is created after the communication objects exist, and its log and
            // signal events are routed through this instance's handlers.
            ScriptEngine = new item.ControllerCore.ScriptEngine.ScriptEngine(this);
            ScriptEngine.LogMessage += ScriptEngine_LogMessage;
            ScriptEngine.ScriptSignal += ScriptEngine_ScriptSignal;
            // Called last, so the worker starts only after the connection, objects, defaults and
            // script handlers are all set up.
            ReStartThread();
        }

            /// <summary>
            /// Creates an instance with field initialisers only; none of the public constructor's
            /// setup runs.
            /// </summary>
            private ControllerCore() {
            }

            /// <summary>
            /// The finaliser hands cleanup to Dispose when the garbage collector finalises an
            /// instance that was not already disposed.
            /// </summary>
            ~ControllerCore() {
                Dispose();
            }
        #endregion
    }

    
}
