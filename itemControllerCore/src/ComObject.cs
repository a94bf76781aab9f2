/*
 * Holds one drive register value as raw 32-bit words or as text, and converts it to and from
 * engineering values (double) using its unit type and the feed and torque constants of the owning
 * ControllerCore. Typed SetValue overloads convert the input, enforce the type rules and raise
 * status flags through the IntValue and StringValue setters, while SetValueFromController and
 * GetValueForController move raw words to and from the controller. A 64-bit value spans two
 * objects whose IDs differ by one: POSH finds its partner at ID + 1 and POSL at ID - 1, and writes
 * mirror both words into both objects. A temporary write saves a snapshot once through
 * StoreBackup, and RestoreBackup writes it back. Values are guarded by DataLocker and limits by
 * MinMaxValueLocker, and WriteXml and ReadXml persist register type, ID and value as attributes.
 */
using System;
using System.Globalization;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;
using item.Logger;

namespace item.ControllerCore {
    /// <summary>
    /// Speichert alle Informationen des ComObjects und bietet dazu verschiedene Tools zum Auslesen und Setzen des Wertes in verschiedenen Formaten.
    /// </summary>
    internal class ComObject : IXmlSerializable {

        #region Memebers
        /// <summary>
        /// Owning core. It supplies the feed and torque constants for every unit conversion,
        /// resolves partner objects by ID for POSH/POSL pairs and for AOUTRANGE/AOUTRESOLUTION, and
        /// receives logged conversion errors, so double reads and writes need it set.
        /// </summary>
        ControllerCore Service = null;

        /// <summary>LogMessage Event für ausstehende Nachrichten (Information, Warning, Error)</summary>
        public event Action<object, LogMessageEventArgs> OnLogMessage;

        /// <summary>
        /// Raw lower limit. It stays int.MinValue unless the constructor narrows it for unsigned
        /// input types or SetMinMax replaces it.
        /// </summary>
        private int _iMinValue = int.MinValue;
        /// <summary>Minimum des ComObjects</summary>
        public double MinValue {
            // Only the raw limit is stored, so the double limit is recomputed on every read with
            // the service's current constants, and changing TotalFeedConstant moves it. For POSL
            // the partner at ID - 1 supplies the high word and this limit the low word; for POSH
            // this limit is the high word and the partner at ID + 1 the low word.
            get {
                if (OutVariableType != typeof(double))
                    return (iMinValue);
                else if(this.OutUnitType == ComUnitType.POSL) {
                    // Example with constant 1: a partner raw minimum of 1 and an own raw minimum
                    // of 0 give (1 << 32) / 2^32 = 1.0.
                    var hComObject = Service.Get((ComObjectType)((int)ID - 1));
                    return (ConvertControllerINTToDoubleValue(ComUnitType.POSL, hComObject.iMinValue, (uint)iMinValue, Service.TotalFeedConstant, Service.TorqueConstant));
                } else if(this.OutUnitType == ComUnitType.POSH) {
                    var lComObject = Service.Get((ComObjectType)((int)ID + 1));
                    return (ConvertControllerINTToDoubleValue(ComUnitType.POSH, iMinValue, (uint)lComObject.iMinValue, Service.TotalFeedConstant, Service.TorqueConstant));
                } else {
                    return (ConvertControllerINTToDoubleValue(OutUnitType, iMinValue, 0, Service.TotalFeedConstant, Service.TorqueConstant));
                }
            }
        }

        /// <summary>Maximum des ComObjects</summary>
        private int _iMaxValue = int.MaxValue;
        public double MaxValue {
            // Works like MinValue, but when the input type is uint the raw maximum is
            // reinterpreted as unsigned before widening to long. Example with unit POS, constant 1
            // and raw -1: as uint this gives 4294967295 / 65536 ≈ 65535.99998, whereas as int it
            // would give -1 / 65536.
            get {
                if (OutVariableType != typeof(double))
                    return (iMaxValue);
                else if(this.OutUnitType == ComUnitType.POSL) {
                    var hComObject = Service.Get((ComObjectType)((int)ID - 1));
                    if(this.InVariableType == typeof(uint))
                        return (ConvertControllerINTToDoubleValue(ComUnitType.POSL, (uint)hComObject.iMaxValue, (uint)iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant));
                    else 
                        return (ConvertControllerINTToDoubleValue(ComUnitType.POSL, hComObject.iMaxValue, (uint)iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant));
                } else if(this.OutUnitType == ComUnitType.POSH) {
                    var lComObject = Service.Get((ComObjectType)((int)ID + 1));
                    if (this.InVariableType == typeof(uint))
                        return (ConvertControllerINTToDoubleValue(ComUnitType.POSH, (uint)iMaxValue, (uint)lComObject.iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant));
                    else
                        return (ConvertControllerINTToDoubleValue(ComUnitType.POSH, iMaxValue, (uint)lComObject.iMaxValue, Service.TotalFeedConstant, Service.TorqueConstant));
                } else {
                    if (this.InVariableType == typeof(uint))
                        return (ConvertControllerINTToDoubleValue(OutUnitType, (uint)iMaxValue, 0, Service.TotalFeedConstant, Service.TorqueConstant));
                    else
                        return (ConvertControllerINTToDoubleValue(OutUnitType, iMaxValue, 0, Service.TotalFeedConstant, Service.TorqueConstant));
                }
            }
        }

        /// <summary>
        /// Guards the two raw limits, so SetMinMax replaces both inside one lock and neither getter
        /// runs between the two assignments.
        /// </summary>
        public object MinMaxValueLocker = new object();
        /// <summary>
        /// Guards the value words and the text. C# locks are re-entrant on the same thread, so
        /// DoubleValue can hold this lock while GetValue_Double and SetValue take it again through
        /// IntValue.
        /// </summary>
        public object DataLocker = new object();

        /// <summary>
        /// Snapshot taken by StoreBackup and written back by RestoreBackup; it only has meaning
        /// while the RESTORE flag is set.
        /// </summary>
        private int _IntValueH_Backup = 0;
        private int _IntValueL_Backup = 0;
        private string _StringValue_Backup = "";
        /// <summary>
        /// For a POSH/POSL pair both objects hold the same high and low word; other objects use
        /// only _IntValueL. _StringValue holds the text of string objects, except IPADDRESS
        /// objects, which keep their address packed in _IntValueL.
        /// </summary>
        private int _IntValueH = 0;
        private int _IntValueL = 0;
        private string _StringValue = null;

        /// <summary>Minimum des ComObjects (Als Rohwert)</summary>
        public int iMinValue {
            get {
                lock (MinMaxValueLocker) {
                    return this._iMinValue;
                }
            }
        }

        /// <summary>Maximum des ComObjects (Als Rohwert)</summary>
        public int iMaxValue {
            get {
                lock (MinMaxValueLocker) {
                    return (this._iMaxValue);
                }
            }
        }

        /// <summary>Gibt den Typ des ComObjects an.</summary>
        public ComObjectType ID { get; private set; }

        /// <summary>Art des Registers (i.e. CAN, Controller, Profibus)</summary>
        public RegisterType RegisterType { get; private set; }

        /// <summary>Input Variablentyp der Objekts.</summary>
        public Type InVariableType { get; private set; }

        /// <summary>Output Variablentyp des Objekts. (Darf nur UINT, INT oder DOUBLE sein)</summary>
        public Type OutVariableType { get; private set; }

        /// <summary>Wenn das Objekt einen double ergibt, ist dies die Einheit des Ausgabewertes</summary>
        public ComUnitType OutUnitType { get; private set; }

        /// <summary>Index des Objekts im CANopen Register (Als XMLAttribute "Index" hinterlegt)</summary>
        public Int16 Index { get; private set; }

        /// <summary>SubIndex des Objekts im CANopen Register (Als XMLAttribute "SubIndex" hinterlegt)</summary>
        public Byte SubIndex { get; private set; }

        /// <summary>Gives the Category for the StartupConfiguration.xml -> DriveParameter. Is NOCATEGORY if its not contained in it.</summary>
        public XMLCategory Category { get; private set; }

        /// <summary>If IsPointer is set. contains the ComObjectID that this object references. Else it is undefined.</summary>
        public ComObjectType PointerID { get; private set; }

        /// <summary>
        /// Status bits. The value setters raise HASVALUE, CHANGED and RWUNIQUEUPDATED, RESTORE
        /// marks a pending backup, and ReadXml sets the DATASIZE bits.
        /// </summary>
        private ComStatusFlags Flags { get; set; } = ComStatusFlags.NONE;

        /// <summary>
        /// High word. Its setter raises no flags, so code that changes it also writes IntValue or
        /// sets CHANGED to make the change visible.
        /// </summary>
        private int IntValueH {
            get {
                lock (DataLocker) {
                    return _IntValueH;
                }
            }
            set {
                lock (DataLocker) { _IntValueH = value; }
            }
        }

        private int IntValue {
            get {
                lock (DataLocker) {
                    return _IntValueL;
                }
            }
            // Raises HASVALUE, CHANGED and RWUNIQUEUPDATED when the word differs or no value is
            // stored yet. The first write therefore always flags, even if it equals the initial 0.
            // Flags are only added here; clearing them is left to ClearFlag.
            set {
                lock (DataLocker) {
                    if (_IntValueL != value || !Flags.HasFlag(ComStatusFlags.HASVALUE))
                        Flags |= (ComStatusFlags.HASVALUE | ComStatusFlags.CHANGED | ComStatusFlags.RWUNIQUEUPDATED);
                    _IntValueL = value;
                }
            }
        }

        /// <summary>
        /// Converting wrapper around GetValue_Double and SetValue(double). The nested lock taken by
        /// IntValue is the same monitor, so this does not deadlock.
        /// </summary>
        private double DoubleValue {
            get {
                lock (DataLocker) {
                    return (GetValue_Double());
                }
            }
            set {
                lock (DataLocker) {
                    SetValue(value, false);
                }
            }
        }

        private string StringValue {
            get {
                lock (DataLocker) {
                    return _StringValue;
                }
            }
            // Flags only on a real change and, unlike IntValue, does not raise RWUNIQUEUPDATED.
            // Assigning null while the text is still the initial null leaves HASVALUE unset.
            set {
                lock (DataLocker) {
                    if (_StringValue != value) {
                        _StringValue = value;
                        Flags |= (ComStatusFlags.CHANGED | ComStatusFlags.HASVALUE);
                    }
                }
            }
        }

        #endregion Memebers

        /// <summary>
        /// Erstellt ein neues ComObject
        /// </summary>
        /// <param name="_ComObjectType">Art des ComObjects</param>
        /// <param name="_RegisterType">Art des Registers in dem das Objekt vorliegt</param>
        /// <param name="_InVariableType">Schreibvariablentyp</param>
        /// <param name="_OutVariableType">Ausgabevariablentyp, darf nur UINT, INT, DOUBLE oder STRING sein</param>
        /// <param name="_OutUnitType">Bei einem Ausgabevarialblentyp DOUBLE, ist dies die Einheit des ausgegebenen Werts</param>
        /// <param name="_Flags">Zusätzliche Flags</param>
        /// <param name="_Index">Ist das ComObject im CANopen Register, ist dies der Index im Register</param>
        /// <param name="_SubIndex">Ist das ComObject im CANopen Register, ist dies der SubIndex im Register</param>
        /// <param name="_Value">Kann auch später mit SetValue gesetzt oder in der XML im Attribut "Value" hinterlegt werden.</param>
        /// <param name="_Category">Category for parameter set import</param>
        public ComObject(ControllerCore _Service, int _ComObjectType, RegisterType _RegisterType, Type _InVariableType, Type _OutVariableType, ComUnitType _OutUnitType = ComUnitType.NONE, ComStatusFlags _Flags = ComStatusFlags.NONE,
            Int16 _Index = 0, Byte _SubIndex = 0, int _Value = 0, XMLCategory _Category = XMLCategory.NOCATEGORY, ComObjectType _PointerID = default(ComObjectType)) {
            // Only int, uint, double and string outputs are accepted; any other type fails
            // construction before a field is set.
            if (_OutVariableType != typeof(int) && _OutVariableType != typeof(double) && _OutVariableType != typeof(string) && _OutVariableType != typeof(uint))
                throw new Exception("ComObject: Wrong variable type found. Supported: UINT, INT, DOUBLE, STRING");

            this.Service = _Service;
            this.ID = (ComObjectType)_ComObjectType;
            this.RegisterType = _RegisterType;
            this.InVariableType = _InVariableType;
            this.OutVariableType = _OutVariableType;
            this.Index = _Index;
            this.OutUnitType = _OutUnitType;
            // Flags are assigned before the initial IntValue write, so the HASVALUE and CHANGED
            // bits raised by that write are kept rather than overwritten.
            this.Flags = _Flags;
            this.SubIndex = _SubIndex;
            this.Category = _Category;
            IntValue = _Value;
            this.PointerID = _PointerID;

            //Setzt die Grenzen des Controllers falls dieser im entsprechenden Datatyp initialisiert wurde.
            if (InVariableType == typeof(uint)) {
                // A uint maximum with all bits set is stored as -1; MaxValue and CheckBounds
                // reinterpret it as 4294967295. Input types not listed here keep the full int
                // range.
                this._iMinValue = 0;
                this._iMaxValue = -1;
            } else if (InVariableType == typeof(ushort)) {
                this._iMinValue = 0;
                this._iMaxValue = ushort.MaxValue;
            } else if (InVariableType == typeof(byte)) {
                this._iMinValue = 0;
                this._iMaxValue = byte.MaxValue;
            }
        }

        /// <summary>
        /// Looks up a resource key in the shared translation engine; GetUnit uses it for localized
        /// unit names.
        /// </summary>
        private static string Translate(string text) {
            return (Translation.TranslationEngine.Engine.TranslateString(text));
        }

        /// <summary>
        /// Raises OnLogMessage with the given fields; with no subscriber the message is dropped.
        /// </summary>
        private void LogEvent(string _Message, int _ErrorCode, bool _ReportToUser = false, LogType _EventType = LogType.Info, Exception ex = null) {
            OnLogMessage?.Invoke(this, new LogMessageEventArgs {
                Message = _Message,
                ErrorCode = _ErrorCode,
                ReportToUser = _ReportToUser,
                EventType = _EventType,
                Exception = ex
            });
        }

        /**
        *   Clone: Erstellt eine Kopie des ComObjects.
        *
        *   Notes:    Exportiert als Kopie im Wert und Einheiten.
        *
        *   Returns:  Eine Kopie des ComObjectValue
        *
        **/
        public ComObjectValue Clone() {
            return (ComObjectValue.Create(this, Service));
        }

        /// <summary>
        /// Liefert einen String der ComObjectID in Form des XMLAttribute
        /// </summary>
        /// <returns></returns>
        public String GetXMLTag() {
            // Returns the enum name, the same text that WriteXml stores in the ID attribute and
            // that ReadXml reads back through Enum.Parse.
            return (ID.ToString());
        }

        /// <summary>Erhält die Einheit</summary> 
        public static string GetUnit(ComUnitType Type, bool MotionIsTranslatorisch = true) {
            // POS, POSL and POSH share one unit, and SPEED and ACCEL switch between linear and
            // rotary units through MotionIsTranslatorisch. GAIN, FACTOR, NONE and every other unit
            // without a case fall through to null, so GetValue_Text appends nothing for them.
            switch (Type) {
                case ComUnitType.TIME:
                    return (Translate("Unit_Milliseconds"));
                case ComUnitType.SPEEDRPM:
                    return (Translate("Unit_RevolutionsPerMinute"));
                case ComUnitType.SPEEDMMS:
                    return (Translate("Unit_MillimetersPerSecond"));
                case ComUnitType.POS:
                case ComUnitType.POSL:
                case ComUnitType.POSH:
                    return (MotionIsTranslatorisch ? Translate("Unit_Millimeters") : Translate("Unit_Revolutions"));
                case ComUnitType.SPEED:
                    return (MotionIsTranslatorisch ? Translate("Unit_MillimetersPerSecond") : Translate("Unit_RevolutionsPerMinute"));
                case ComUnitType.ACCEL:
                    return (MotionIsTranslatorisch ? Translate("Unit_MillimetersPerSecondSquared") : Translate("Unit_RevolutionsPerMinuteSeconds"));
                case ComUnitType.ROTORANGLE:
                    return ("°");
                case ComUnitType.ROTORANGLE1000:
                    return (Translate("Unit_Millimeters"));
                case ComUnitType.VOLT:
                    return ("V");
                case ComUnitType.CURRENT:
                    return ("A");
                case ComUnitType.CURRENTEFF:
                    return ("A");
                case ComUnitType.TORQUE:
                    return ("Nm");
                case ComUnitType.TORQUEFEEDFORWARD:
                    return (Translate("Unit_TorqueFeedForward"));
                case ComUnitType.TORQUESCALE:
                    return (Translate("Unit_NewtonMetersPerVolt"));
                case ComUnitType.POWER:
                    return ("W");
                case ComUnitType.RESISTANCE:
                    return ("Ohm");
                case ComUnitType.TEMP:
                    return ("°C");
                case ComUnitType.FEEDCONSTANT:
                    return (Translate("Unit_MillimetersPerRevolution"));
                case ComUnitType.TORQUECONSTANT:
                    return (Translate("Unit_NewtonMetersPerAmpere"));
                case ComUnitType.TORQUECHANGE:
                    return (Translate("Unit_NewtonMetersPerSecond"));
                case ComUnitType.PERCENT:
                    return ("%");
            }
            return (null);
        }

        /// <summary> Prüft ob der Statusflag des ComObjects gesetzt ist.</summary>
        public bool HasFlag(ComStatusFlags Flag) {
            // True if any bit of Flag is set, not only when all are set. With only CHANGED set,
            // HasFlag(CHANGED | HASVALUE) is true.
            return ((this.Flags & Flag) != 0);
        }

        /**
        *   GetValue: Gibt den Wert des ComObjects im in der Method kennzeichneten Datentyp aus.
        *
        *   Parameters:
        *       @T                --> Kennzeichnung des Datentyps mit dem der Wert ausgegeben wird
        *       @Decimals (Option)    --> Nur bei String. Gibt an auf wieviele Stellen gerundet wird.
        *
        *   Notes:    Gibt bei double IMMER einen double zurück, bei string IMMER einen string.
        *
        *   Returns:  Wert entsprechend des Datentyps
        *
        **/
        public T GetValue<T>(int Decimals = -1) {
            // Chooses the reader by T, not by OutVariableType, so a mismatch throws inside the
            // reader; GetValue<int> on a double object is one such case. The dynamic cast converts
            // the boxed result to T at run time. bool is true only for a raw value of exactly 1,
            // and any other T yields default(T).
            if (typeof(T) == typeof(double))
                return (dynamic)(GetValue_Double());
            else if (typeof(T) == typeof(int))
                return (dynamic)(GetValue_Int());
            else if (typeof(T) == typeof(uint))
                return (dynamic)(GetValue_UInt());
            else if (typeof(T) == typeof(string))
                return (dynamic)(GetValue_String(Decimals));
            else if (typeof(T) == typeof(bool))
                return (dynamic)(GetValue_Int() == 1);
            else
                return (default(T));
        }

        /**
        *   GetValue: Gibt den Wert des ComObjects zurück
        *
        *   Notes:    Gibt bei double IMMER einen double zurück, bei string IMMER einen string.
        *
        *   Returns:  Wert als objekt (ob int, double oder string wird anhand des Ausgabewertparameters klar)
        *
        **/
        public object GetValue() {
            // Dispatches on OutVariableType, so the boxed result always has the declared output
            // type.
            if (OutVariableType == typeof(double))
                return (GetValue_Double());
            else if (OutVariableType == typeof(int))
                return (GetValue_Int());
            else if (OutVariableType == typeof(uint))
                return (GetValue_UInt());
            else if (OutVariableType == typeof(string))
                return (GetValue_String());
            else
                return (GetValue_Double());
        }

        /// <summary>
        /// Liefert Wert und Einheit als Text
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Formats through GetValue_Text, so the text carries the unit and an empty value gives
            // an empty string.
            return (this.GetValue_Text());
        }

        #region Static Methods

        //Da hier double zurückgegeben wird gibt es undnötige Rundungsfehler mit Accuracys welche im int64/uint64 gut zu erfassen sind.
        /**
        *   ConvertControllerINTToDoubleValue: Konvertiert den integer Wert des Controllers in die in XML spezifizierte Einheit.
        *
        *   Parameters:
        *       @From      --> Einheit des Wertes
        *       @Value     --> Eingangswert
        *       @ValueLow  --> Wenn die Einheit POSH oder POSL sind wird dieser Wert als unterer Teil entsprechend äquivalent zusammengesetzt
        *       @TotalFeedConstant --> Vorschubkonstante
        *       @TorqueConstant --> Drehmomentkonstante
        *
        *   Notes:    
        *
        *   Returns: Ausgangswert mit Einheit
        *
        **/
        static public double ConvertControllerINTToDoubleValue(ComUnitType From, long Value, uint ValueLow = 0, double TotalFeedConstant = 1, double TorqueConstant = 1) {
            // Converts a raw controller integer to an engineering value. Each case divides by a
            // fixed scale, and the linear and torque cases also multiply by TotalFeedConstant or
            // TorqueConstant. Examples with constant 1: TIME 25000 gives 2.5, POS 131072 gives
            // 2.0, TEMP 400 gives 25.0. TIME reinterprets the value as uint first, so -1 gives
            // 429496.7295.
            try {
                switch (From) {
                    case ComUnitType.TIME:
                        return ((uint)Value / 10000.0);
                    case ComUnitType.SPEED:
                        return Value * TotalFeedConstant / 245760.0;
                    case ComUnitType.SPEEDRPM:
                        return Value / 4096.0;
                    case ComUnitType.SPEEDMMS:
                        return Value * TotalFeedConstant / 245760d;
                    case ComUnitType.ACCEL:
                        return Value * TotalFeedConstant / 15360d;
                    case ComUnitType.POS:
                        return Value * TotalFeedConstant / 65536d;
                    case ComUnitType.POSL:
                    case ComUnitType.POSH:
                        // The high word is shifted into the upper 32 bits and ValueLow fills the
                        // lower 32, giving a count of 2^-32 steps of TotalFeedConstant. Example
                        // with constant 1: Value 1 and ValueLow 2147483648 give 6442450944 /
                        // 4294967296 = 1.5.
                        var dValue = (Value << 32) | ValueLow;
                        return dValue / 4294967296.0 * TotalFeedConstant;
                    case ComUnitType.ROTORANGLE:
                        return Value / 65536.0 / 32768.0 * 180;
                    case ComUnitType.ROTORANGLE1000:
                        return Value * TotalFeedConstant / 1000d;
                    case ComUnitType.GAIN:
                        return Value / 65536.0;
                    case ComUnitType.VOLT:
                        return Value / 65536.0;
                    case ComUnitType.CURRENT:
                        return Value / 65536.0;
                    case ComUnitType.CURRENTEFF:
                        return Value / 92681.9024896;
                    case ComUnitType.TORQUE:
                        return Value * TorqueConstant / 92681.9024896;
                    case ComUnitType.TORQUESCALE:
                        return Value * TorqueConstant / 92681.9024896;
                    case ComUnitType.TORQUECHANGE:
                        return Value * TorqueConstant / 362.0386816;
                    case ComUnitType.POWER:
                    case ComUnitType.RESISTANCE:
                        return Value / 256.0;
                    case ComUnitType.TEMP:
                        return Value / 16.0;
                    case ComUnitType.TORQUECONSTANT:
                        return Value / 4096.0;
                    case ComUnitType.PERCENT:
                        return (Value / 655.36);
                    case ComUnitType.FEEDCONSTANT:
                    case ComUnitType.FACTOR:
                        return Value / 65536.0;
                    case ComUnitType.TORQUEFEEDFORWARD:
                        return Value / 16777216.0;
                    case ComUnitType.NONE:
                    default:
                        // Units without their own case, NONE included, use a divisor of 10000, so
                        // raw 12345 gives 1.2345.
                        return Value / 10000.0;
                }
            } catch (Exception e) {
                // Any exception is rethrown wrapped, with both constants in the message and the
                // original kept as the inner exception.
                var msg = "ConvertControllerINTToDoubleValue(): Conversion failed with FEEDCONSTANT: " + TotalFeedConstant.ToString("0.0") + " and TorqueConstant: " + TorqueConstant.ToString("0.0");
                throw new Exception(msg, e);
            }
        }

        /**
        *   ConvertDoubleToControllerINT: konvertiert den in der XML spezifizierte Wert (z.B. 0.6754 m/s) in den wert des Controllers
        *
        *   Parameters:
        *       @From      --> Einheit aus der konvertiert wird
        *       @Value     --> Eingangswert
        *       @TotalFeedConstant --> Vorschubkonstante
        *       @TorqueConstant --> Drehmomentkonstante
        *
        *   Notes:    
        *
        *   Returns: Ausgangswert ohne Einheit
        *
        **/
        static public int ConvertDoubleToControllerINT(ComUnitType From, double Value, double TotalFeedConstant = 1, double TorqueConstant = 1) {
            // Inverse of ConvertControllerINTToDoubleValue: multiplies by the scale and divides by
            // the constant. Most cases truncate toward zero through an (int) cast; for example
            // TEMP 25.99 gives 415.84 and then 415. POSH, POSL and NONE use Convert instead, which
            // rounds to the nearest integer with ties to even.
            try {
                switch (From) {
                    case ComUnitType.TIME:
                        var value = Value * 10000.0;
                        // Results at or above uint.MaxValue return -1, which is the all-ones uint
                        // pattern. Smaller results pass through uint, so results above
                        // int.MaxValue keep their bit pattern. Example: 2.5 gives 25000.
                        return (value >= uint.MaxValue) ? -1 : (int)(uint)value;
                    case ComUnitType.SPEED:
                        var dSpeed = ((Value / TotalFeedConstant) * 245760.0);
                        // Only the upper end is clamped: with constant 1, 10 gives 2457600, and
                        // anything above 2048000000 raw is cut to that value. Negative results are
                        // not clamped.
                        if (dSpeed > 2048000000.0) dSpeed = 2048000000.0;
                        return ((int)dSpeed);
                    case ComUnitType.SPEEDRPM:
                        return ((int)(Value * 4096));
                    case ComUnitType.SPEEDMMS:
                        var dSpeedMmS = ((Value / TotalFeedConstant) * 245760.0);
                        if (dSpeedMmS > 2048000000.0) dSpeedMmS = 2048000000.0;
                        return ((int)dSpeedMmS);
                    case ComUnitType.ACCEL:
                        return ((int)(Value / TotalFeedConstant * 15360));
                    case ComUnitType.POS:
                        return ((int)(Value * 65536.0 / TotalFeedConstant));
                    case ComUnitType.ROTORANGLE:
                        return ((int)(Value * 65536.0 * 32768.0 / 180.0));
                    case ComUnitType.ROTORANGLE1000:
                        return ((int)(Value * 1000.0 / TotalFeedConstant));
                    case ComUnitType.GAIN:
                        return ((int)(Value * 65536));
                    case ComUnitType.VOLT:
                        return ((int)(Value * 65536));
                    case ComUnitType.CURRENT:
                        return ((int)(Value * 65536));
                    case ComUnitType.CURRENTEFF:
                        return ((int)(Value * 92681.9024896));
                    case ComUnitType.TORQUE:
                        return ((int)(Value * 92681.9024896 / TorqueConstant));
                    case ComUnitType.TORQUEFEEDFORWARD:
                        return ((int)(Value * 16777216.0));
                    case ComUnitType.TORQUESCALE:
                        return ((int)(Value * 92681.9024896 / TorqueConstant));
                    case ComUnitType.POWER:
                    case ComUnitType.RESISTANCE:
                        return ((int)(Value * 256.0));
                    case ComUnitType.TEMP:
                        return ((int)(Value * 16));
                    case ComUnitType.TORQUECONSTANT:
                        return ((int)(Value * 4096));
                    case ComUnitType.TORQUECHANGE:
                        return ((int)(Value * 362.0386816 / TorqueConstant));
                    case ComUnitType.PERCENT:
                        var dPercent = (Value * 655.36);
                        return ((int)dPercent);
                    case ComUnitType.FEEDCONSTANT:
                    case ComUnitType.FACTOR:
                        return ((int)(Value * 65536));
                    case ComUnitType.POSH:
                        // POSH and POSL both come from one 64-bit count of 2^-32 steps; POSH keeps
                        // the upper 32 bits and the POSL cast keeps the lower 32. Example with
                        // constant 1: 1.5 gives 6442450944, so POSH is 1 and POSL has the bit
                        // pattern 0x80000000. Convert.ToInt64 throws OverflowException for NaN or
                        // out-of-range input, and the catch wraps it.
                        Int64 dPOSH = Convert.ToInt64(Value / TotalFeedConstant * 4294967296.0);
                        return ((int)(dPOSH >> 32));
                    case ComUnitType.POSL:
                        Int64 dPOSL = Convert.ToInt64(Value / TotalFeedConstant * 4294967296.0);
                        return ((int)(dPOSL));
                    case ComUnitType.NONE:
                    default:
                        // Convert.ToInt32 rounds and throws for results outside the int range;
                        // 1.2345 gives 12345.
                        return (Convert.ToInt32(Value * 10000.0));
                }
            } catch (Exception e) {
                // Same wrapping as the reverse conversion, so an OverflowException from Convert
                // arrives as the inner exception.
                var msg = "ConvertDoubleToControllerINT(): Conversion failed with FEEDCONSTANT: " + TotalFeedConstant.ToString("0.0") + " and TorqueConstant: " + TorqueConstant.ToString("0.0");
                throw new Exception(msg, e);
            }
        }

        #endregion Static Methods

        /// <summary> Setzt den Wert auf 0 bzw. auf einen leeren Text.</summary>
        internal void ClearValue() {
            // Chooses the writer by unit. POSH/POSL go through SetValue64, which zeroes both words
            // in this object and its partner but requires a double output. STRING uses the string
            // overload. Everything else goes through SetValue(int), which forwards to the uint or
            // double overload by output type and throws for int objects whose unit is not NONE or
            // IPADDRESS (SCALEAOUT0/1 excepted).
            if (OutUnitType == ComUnitType.POSH || OutUnitType == ComUnitType.POSL)
                SetValue64(0.0, false);
            else if (OutUnitType == ComUnitType.STRING)
                SetValue("", false);
            else
                SetValue(0, false);
        }

        /**
        *   GetUnitFactor: gibt den Umrechnungsmultiplikator zwischen Rohwert und der Einheit des ComObjects zurück
        *
        *   Notes:    
        *
        *   Returns: Umrechnungsmultiplikator      
        **/
        public double GetUnitFactor() {
            // Raw counts per engineering unit, kept in a table separate from the conversion
            // methods; the SCALEAOUT0/SCALEAOUT1 formula in SetValue(double) and GetValue_Double
            // uses it. SPEED and POS depend on the current TotalFeedConstant; for example POS with
            // constant 2 gives 32768. Units without a case give 1.0.
            switch (OutUnitType) {
                case ComUnitType.CURRENT:
                    return (65536.0);
                case ComUnitType.CURRENTEFF:
                    return (92681.9024896);
                case ComUnitType.ACCEL:
                    return (15360.0 / 100.0);
                case ComUnitType.SPEED:
                    return (245760.0 / Service.TotalFeedConstant);
                case ComUnitType.POS:
                    return (65536.0 / Service.TotalFeedConstant);
                case ComUnitType.POSH:
                    return (1);
                case ComUnitType.POSL:
                    return (4294967295);
                case ComUnitType.TORQUE:
                    return (4096.0);
                case ComUnitType.VOLT:
                    return (65536.0);
                //Kleinste Auflösung in W = 1/256
                case ComUnitType.POWER:
                    return (256);
                case ComUnitType.GAIN:
                    return (65536.0);
                case ComUnitType.TIME:
                    return (1000 * 10);
                case ComUnitType.TEMP:
                    return (16.0);
                case ComUnitType.FACTOR:
                    return (65536.0);
                case ComUnitType.PERCENT:
                    return (65536.0);
                case ComUnitType.RESISTANCE:
                    return (4096.0);
                case ComUnitType.ROTORANGLE:
                    return (11930465.0);
                case ComUnitType.TORQUECHANGE:
                    return (256);
            }

            return (1.0);
        }

        /// <summary> Setzt Minimum und Maximum des ComObjects.</summary>
        internal void SetMinMax(Int32 Min, Int32 Max) {
            lock (MinMaxValueLocker) {
                _iMinValue = Min;
                _iMaxValue = Max;
            }
        }

        /// <summary> Setzt Minimum und Maximum des ComObjects. Konvertiert double in Int32.</summary>
        internal void SetMinMax(double Min, double Max) {
            // Converts the limits with the current unit and constants, then stores them raw.
            // MinValue and MaxValue convert back with whatever constants apply when they are read,
            // so the unit must be set before this call.
            Int32 iMin = ConvertDoubleToControllerINT(OutUnitType, Min, Service.TotalFeedConstant, Service.TorqueConstant);
            Int32 iMax = ConvertDoubleToControllerINT(OutUnitType, Max, Service.TotalFeedConstant, Service.TorqueConstant);

            SetMinMax(iMin, iMax);
        }

        /**
        *   CheckBounds: Prüft ob ein Wert im erlaubten Bereich ist.
        *
        *   Parameters:
        *       @Value        --> zu prüfender Wert
        *   Notes:    
        *
        *   Returns: den geprüften Wert.      
        *
        **/
        internal object CheckBounds(Object Value) {
            // Clamps the value against the limits for the output type and returns the boxed value,
            // which may have been replaced; a value of any other runtime type is returned
            // unchanged. The double branch reads MinValue and MaxValue, which recompute through
            // Service on every access.
            if (OutVariableType == typeof(double)) {
                if (Value.GetType() == typeof(double)) {
                    if ((double)Value < MinValue)
                        Value = MinValue;
                    else if ((double)Value > MaxValue)
                        Value = MaxValue;
                }

                return Value;

            } else if (OutVariableType == typeof(int)) {
                if (Value.GetType() == typeof(int)) {
                    if ((int)Value < iMinValue)
                        Value = iMinValue;
                    else if ((int)Value > iMaxValue)
                        Value = iMaxValue;
                } else if (Value.GetType() == typeof(uint)) {
                    // A uint value in an int object is checked against the limits floored at 0;
                    // for example, an iMaxValue of -5 clamps every uint value to 0.
                    if ((uint)Value < Math.Max(0, iMinValue))
                        Value = (uint)Math.Max(0, iMinValue);
                    else if ((uint)Value > Math.Max(0, iMaxValue))
                        Value = (uint)Math.Max(0, iMaxValue);
                }

                return Value;

            } else if (OutVariableType == typeof(uint)) {
                // For a uint object the raw limits are reinterpreted as uint, so a maximum of -1
                // means 4294967295.
                if (Value.GetType() == typeof(uint)) {
                    if ((uint)Value < (uint)iMinValue)
                        Value = (uint)iMinValue;
                    else if ((uint)Value > (uint)iMaxValue)
                        Value = (uint)iMaxValue;

                } else if (Value.GetType() == typeof(int)) {
                    // An int value is compared by its bit pattern, so -1 counts as 4294967295.
                    // When it is clamped, the result is boxed as int (iMinValue or iMaxValue), not
                    // as uint.
                    if ((uint)((int)Value) < (uint)iMinValue)
                        Value = iMinValue;
                    else if ((uint)((int)Value) > (uint)iMaxValue)
                        Value = iMaxValue;
                }

                return Value;
            }
            return Value;
        }

        /// <summary>Setzt den Statusflag des ComObjects.</summary>
        public void SetFlag(ComStatusFlags Flag) {
            this.Flags |= Flag;
        }

        /// <summary>Entfernt den Statusflag des ComObjects.</summary>
        public void ClearFlag(ComStatusFlags Flag) {
            // Clears every bit of Flag; bits outside Flag stay as they are.
            this.Flags = (ComStatusFlags)((int)this.Flags & ~(int)Flag);
        }

        /// <summary>
        /// Setzt die Einheit im OutUnitType entsprechend des übergebenen Registerobjects
        /// </summary>
        /// <param name="Function">Function 1,2 = SPEED, 3,4,5,6,7 = CURRENTEFF, 8,9 = ROTORANGLE, 11,12 = POS, 13 = VOLT, sonst NONE</param>
        internal void SetAnalogUnitType(uint Function) {
            // Codes 0, 10 and anything above 13 give NONE. The raw word is not rescaled, so the
            // double reading of the same word changes with the new unit, and for SCALEAOUT0/1
            // GetUnitFactor follows the new unit too.
            if (Function >= 1 && Function <= 2)
                OutUnitType = ComUnitType.SPEED;
            else if (Function >= 3 && Function <= 7)
                OutUnitType = ComUnitType.CURRENTEFF;
            else if (Function == 8)
                OutUnitType = ComUnitType.ROTORANGLE;
            else if (Function == 9)
                OutUnitType = ComUnitType.ROTORANGLE;
            else if (Function >= 11 && Function <= 12)
                OutUnitType = ComUnitType.POS;
            else if (Function == 13)
                OutUnitType = ComUnitType.VOLT;
            else
                OutUnitType = ComUnitType.NONE;

            // Drops any data-type bits and raises CHANGED and UNITCHANGED, so the unit switch is
            // flagged even though the value word is untouched.
            this.Flags &= ~ComStatusFlags.DATATYPEMASK;
            this.Flags |= ComStatusFlags.CHANGED;
            this.Flags |= ComStatusFlags.UNITCHANGED;
        }

        /// <summary>
        /// Setzt die Einheit im OutUnitType entsprechend des übergebenen Registerobjects
        /// </summary>
        /// <param name="UnitType">UnitType an den der aktuelle ComUnitType gesetzt werden soll</param>
        internal void SetUnitType(ComUnitType UnitType) {
            // Unlike SetAnalogUnitType, sets no flags and leaves the data-type bits alone.
            OutUnitType = UnitType;
        }

        /**
        *   SetValue: Setzt den Wert mit dem der Datentyp des Wertes mit der Einheit verrechnet wird.
        *
        *   Parameters:
        *       @Value        --> Wert (Bei Einheit POSL oder POSH-> 64 bit Wert)
        *       @SetTemporary --> Wenn True wird der Wert erst zurückgesetzt wenn bei aufruf von ClearVariables
        *                          ClearOnExit gesetzt ist.
        *
        *   Notes:    Wenn ein Wert nicht gesetzt werden kann oder Wert nicht im Datentype existiert wird eine Exception geworfen.
        *
        *   Returns: True wenn kein Fehler aufgetreten ist.
        *
        **/
        [Obsolete()]
        public Boolean SetValue(object value, Boolean SetTemporary = false) {
            // Dispatches on the runtime type. Enums are unboxed as int, which works for enums
            // whose underlying type is int. Any other type returns false without writing.
            if (value.GetType() == typeof(double))
                return SetValue((double)value, SetTemporary);
            else if (value.GetType() == typeof(int) || value.GetType().IsEnum)
                return SetValue((int)value, SetTemporary);
            else if (value.GetType() == typeof(uint))
                return SetValue((uint)value, SetTemporary);
            else if (value.GetType() == typeof(string))
                return SetValue((string)value, SetTemporary);
            else
                return (false);
        }

        internal Boolean SetValue(double value, Boolean SetTemporary = false) {
            // The type and 64-bit checks throw inside the try, so callers get false rather than an
            // exception; conversion overflow is handled the same way.
            try {
                if (OutVariableType != typeof(double)) {
                    throw new Exception("SetValue (double): Trying to set ComObject with a double, but it is not a double type.");
                }

                if (OutUnitType == ComUnitType.POSH || OutUnitType == ComUnitType.POSL) {
                    throw new Exception("SetValue (double): Trying to set ComObject with a double, but it is a 64bit value");
                }

                // The backup is taken only before the first temporary write. While RESTORE is set,
                // later temporary writes keep the earlier snapshot, so RestoreBackup returns to
                // the value from before the first one.
                if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

                if (this.RegisterType == RegisterType.Controller && (ID == ComObjectType.SCALEAOUT0 || ID == ComObjectType.SCALEAOUT1)) {
                    var unitFactor = GetUnitFactor();
                    var AOUTRANGE = Service.GetComObjectValue<double>(ComObjectType.AOUTRANGE);
                    var AOUTRESOLUTION = Service.GetComObjectValue<double>(ComObjectType.AOUTRESOLUTION);
                    // The stored raw value is C / value, with C = AOUTRANGE * 4294967295 /
                    // (unitFactor * AOUTRESOLUTION). GetValue_Double uses the same reciprocal
                    // form, so a write reads back unchanged. Example with C = 1000: 4 stores 250,
                    // and 1000 / 250 reads back 4. A value of 0 gives infinity, which the cap
                    // turns into int.MaxValue.
                    value = (AOUTRANGE / (value * unitFactor * AOUTRESOLUTION) * 4294967295.0);
                    if (value > int.MaxValue) value = int.MaxValue;
                    IntValue = (int)value;
                    return (true);
                }


                if (OutUnitType == ComUnitType.POSL || OutUnitType == ComUnitType.POSH) {
                    return (SetValue64(value, SetTemporary));
                }

                IntValue = ConvertDoubleToControllerINT(OutUnitType, value, Service.TotalFeedConstant, Service.TorqueConstant);

                // For the EINRICHTDREHZAHL object the raw value is capped at 65535 after
                // conversion; this second write can raise the change flags again.
                if (ID == ComObjectType.EINRICHTDREHZAHL) IntValue = Math.Min(IntValue, 65535);
            } catch (Exception) {
                return (false);
            }
            return (true);
        }

        internal Boolean SetValue(int value, Boolean SetTemporary = false) {
            // Non-negative ints for uint objects and all ints for double objects forward to those
            // overloads. A negative int for a uint object falls through and, if it passes the unit
            // check, is stored as its bit pattern.
            if (OutVariableType == typeof(uint) && value >= 0) {
                return (SetValue((uint)value, SetTemporary));
            } else if (OutVariableType == typeof(double)) {
                return (SetValue((double)value, SetTemporary));
            }

            // Raw int writes are allowed only for unitless, IPADDRESS or SCALEAOUT0/1 objects;
            // this exception is not caught here.
            if (OutUnitType != ComUnitType.NONE && OutUnitType != ComUnitType.IPADDRESS && ID != ComObjectType.SCALEAOUT0 && ID != ComObjectType.SCALEAOUT1) {
                throw new Exception("SetValue (int): Trying to set INT ComObject with an OutUnitType != ComUnitType.NONE");
            }

            if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

            //SetTemporary wird später in ClearVariables abgefragt falls notwendig.
            if (OutUnitType == ComUnitType.POSH) IntValueH = value; else IntValue = value;

            return (true);
        }

        internal Boolean SetValue(UInt32 value, Boolean SetTemporary = false) {
            // Only uint objects take this overload. The value is stored by reinterpreting its
            // bits, so 3000000000 becomes -1294967296 and reads back through GetValue_UInt as
            // 3000000000.
            if (OutVariableType != typeof(uint)) {
                throw new Exception("SetValue (uint): Trying to set ComObject with an uint, but it is not an uint type.");
            }

            if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

            //SetTemporary wird später in ClearVariables abgefragt falls notwendig.
            IntValue = (Int32)value;

            return (true);
        }

        [Obsolete()]
        internal Boolean SetValue(string value, Boolean SetTemporary = false) {
            // For non-string objects the text is parsed and forwarded to the typed overload.
            // Convert throws FormatException or OverflowException on bad text, and neither is
            // caught here.
            if (OutVariableType != typeof(string)) {
                if (OutVariableType == typeof(int)) {
                    // Any text containing 0x is parsed as hexadecimal; Convert with base 16
                    // accepts the 0x prefix, so 0x1F gives 31.
                    if (value.Contains("0x"))
                        return (SetValue(Convert.ToInt32(value, 16), SetTemporary));
                    else
                        return (SetValue(Convert.ToInt32(value), SetTemporary));
                } else if (OutVariableType == typeof(uint)) {
                    if (value.Contains("0x"))
                        return (SetValue(Convert.ToUInt32(value, 16), SetTemporary));
                    else
                        return (SetValue(Convert.ToUInt32(value), SetTemporary));
                } else if (OutVariableType == typeof(double)) {
                    // Normalizes decimal commas before invariant parsing. When both separators
                    // occur, dots are dropped as group separators, so 1.234,5 becomes 1234.5; a
                    // lone comma becomes a dot, so 2,5 becomes 2.5.
                    if (value.Contains(",") && value.Contains(".")) {
                        value = value.Replace(".", "");
                        value = value.Replace(",", ".");
                    } else if (value.Contains(",")) {
                        value = value.Replace(",", ".");
                    }
                    return (SetValue(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture), SetTemporary));
                } else {
                    throw new Exception("SetValue (string): Trying to set ComObject with an unknown OutVariableType");
                }
            }

            if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

            // IPADDRESS text is packed into IntValue instead of StringValue; blank text takes the
            // else branch and is stored as a string.
            if (this.OutUnitType == ComUnitType.IPADDRESS && !string.IsNullOrWhiteSpace(value)) {
                //IP-Adresse
                //a.b.c.d -> 0xaabbccdd
                string[] IPNode = value.Split(new char[] { '.' }, 4);
                if (IPNode.Length >= 4) {
                    Byte a = (Byte)Convert.ToInt32(IPNode[0]);
                    Byte b = (Byte)Convert.ToInt32(IPNode[1]);
                    Byte c = (Byte)Convert.ToInt32(IPNode[2]);
                    Byte d = (Byte)Convert.ToInt32(IPNode[3]);

                    IntValue = (a << 24) | (b << 16) | (c << 8) | d;
                } else {
                    //versuche int Bzw networkID
                    try {
                        // Text with fewer than four dot-separated parts is read as a plain
                        // integer; text that does not parse stores the fixed fallback constant.
                        IntValue = int.Parse(value);
                    } catch (Exception) {
                        IntValue = -1062731694;
                    }
                }
            } else
                StringValue = value;

            return (true);
        }

        internal Boolean SetValue64(double value, Boolean SetTemporary = false) {
            // Writes a 64-bit value across the POSH/POSL pair. Only double objects with one of
            // these units qualify, and these checks throw before the try.
            if (OutVariableType != typeof(double)) {
                throw new Exception("SetValue64 (double): Trying to set ComObject with a double, but it is not a double type.");
            }

            if (OutUnitType != ComUnitType.POSH && OutUnitType != ComUnitType.POSL) {
                throw new Exception("SetValue64 (double): Trying to set ComObject with a 64bit double, but this is a 32bit ComObject.");
            }

            if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

            try {
                int High = 0, Low = 0;
                // With a NaN or zero constant both words stay 0, so the stored value becomes 0
                // instead of the division being attempted.
                if (!Double.IsNaN(Service.TotalFeedConstant) && Service.TotalFeedConstant != 0.0) {
                    // Example with constant 2: 3 gives 1.5 * 2^32 = 6442450944, so High is 1 and
                    // Low has the bit pattern 0x80000000. GetValue_64 rebuilds 1.5, and
                    // GetValue_Double multiplies by 2 to return 3.
                    Int64 iValue = Convert.ToInt64(value / Service.TotalFeedConstant * 4294967296.0);
                    High = (int)(iValue >> 32);
                    Low = (int)(iValue);
                }
                ComObject partnerComObject = null;
                // The partner is the neighbouring ID: ID + 1 for POSH, ID - 1 for POSL. A missing
                // partner is skipped. Its private setters are reachable because it is the same
                // class.
                if (OutUnitType == ComUnitType.POSH) {
                    ComObjectType comObjectID = (ComObjectType)((int)(ID) + 1);
                    partnerComObject = Service.Get(comObjectID);
                } else {
                    ComObjectType comObjectID = (ComObjectType)((int)(ID) - 1);
                    partnerComObject = Service.Get(comObjectID);
                }
                if (partnerComObject != null) {
                    // The high word setter raises no flags, so when the high word changes, the low
                    // word is written first as Low + 1 and then as Low. One of the two writes
                    // always differs from the stored word, which guarantees CHANGED even when the
                    // low word ends up equal to its old value.
                    if (partnerComObject.IntValueH != High) {
                        partnerComObject.IntValueH = High;
                        partnerComObject.IntValue = Low + 1;
                    }
                    partnerComObject.IntValue = Low;
                }

                // Same high-then-low sequence for this object, so both members of the pair end
                // with identical words.
                if (IntValueH != High) {
                    IntValueH = High;
                    IntValue = Low + 1;
                }
                IntValue = Low;
            } catch (Exception) {
                return (false);
            }

            return (true);
        }

        internal Boolean SetValue64(Int32 High, Int32 Low, Boolean SetTemporary = false) {
            // Same as SetValue64(double), but the words arrive already split, so no constant is
            // applied and no rounding occurs.
            if (OutVariableType != typeof(double)) {
                throw new Exception("SetValue64 (int,int): Trying to set ComObject with two ints, but it is not a double type.");
            }

            if (OutUnitType != ComUnitType.POSH && OutUnitType != ComUnitType.POSL) {
                throw new Exception("SetValue64 (int,int): Trying to set ComObject with a 64bit value, but this is a 32bit ComObject.");
            }

            if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

            ComObject partnerComObject = null;
            if (OutUnitType == ComUnitType.POSH) {
                ComObjectType comObjectID = (ComObjectType)((int)(ID) + 1);
                partnerComObject = Service.Get(comObjectID);
            } else {
                ComObjectType comObjectID = (ComObjectType)((int)(ID) - 1);
                partnerComObject = Service.Get(comObjectID);
            }

            if (partnerComObject != null) {
                if (partnerComObject.IntValueH != High) {
                    partnerComObject.IntValueH = High;
                    partnerComObject.IntValue = Low + 1;
                }
                partnerComObject.IntValue = Low;
            }

            if (IntValueH != High) {
                IntValueH = High;
                IntValue = Low + 1;
            }
            IntValue = Low;

            return (true);
        }

        #region SetValue for Controller

        /**
        *   SetValueFromController: Setzt den aus dem Controller gelesenen Wert in den Speicher des ComObjects.
        *
        *   Parameters:
        *       @value        --> Wert (Bei Einheit POSL oder POSH-> 64 bit Wert)
        *       @SetTemporary --> Wenn True wird der Wert erst zurückgesetzt wenn bei aufruf von ClearVariables
        *                          ClearOnExit gesetzt ist.
        *   Notes:    
        *
        *   Returns: True.
        *
        **/
        internal Boolean SetValueFromController(int value, Boolean SetTemporary = false) {
            // Stores a word read from the controller without unit conversion or bounds checks.
            if (SetTemporary) { if (!HasFlag(ComStatusFlags.RESTORE)) StoreBackup(); }

            // Each register of a POSH/POSL pair carries one word. A POSH read sets the high word
            // and a POSL read the low word, each in this object and in its partner, so either
            // object holds the full 64-bit value once both have been read.
            if (OutUnitType == ComUnitType.POSH || OutUnitType == ComUnitType.POSL) {
                ComObject partnerComObject = null;
                if (OutUnitType == ComUnitType.POSH) {
                    ComObjectType comObjectID = (ComObjectType)((int)(ID) + 1);
                    partnerComObject = Service.Get(comObjectID);
                    // The high word setter raises no flags, so CHANGED is raised here when the
                    // high word moves.
                    if (partnerComObject != null && partnerComObject.IntValueH != value) { partnerComObject.IntValueH = value; partnerComObject.SetFlag(ComStatusFlags.CHANGED); }
                    if (IntValueH != value) { IntValueH = value; SetFlag(ComStatusFlags.CHANGED); }
                } else {
                    ComObjectType comObjectID = (ComObjectType)((int)(ID) - 1);
                    partnerComObject = Service.Get(comObjectID);
                    // The low word goes through the IntValue setter, which raises the change flags
                    // itself.
                    if (partnerComObject != null) partnerComObject.IntValue = value;
                    IntValue = value;
                }
            } else {
                IntValue = value;
            }

            return (true);
        }

        internal Boolean SetValueFromController(UInt32 value, Boolean SetTemporary = false) {
            // Reinterprets the bits, so 4294967295 is passed on as -1.
            SetValueFromController((int)value, SetTemporary);

            return (true);
        }

        internal int GetValueForController() {
            // Returns the word this register carries: the high word for POSH and the low word for
            // all others, mirroring SetValueFromController.
            if (OutUnitType != ComUnitType.POSH)
                return (IntValue);
            else
                return (IntValueH);
        }

        #endregion



        /// <summary> Sichert den Inhalt des ComObjects. (Value, String etc.) Zum wiederherstellen aufrufen RestoreBackup(). </summary> 
        internal void StoreBackup() {
            // Copies the backing fields directly and marks RESTORE, which keeps later temporary
            // writes from overwriting the snapshot.
            _IntValueH_Backup = _IntValueH;
            _IntValueL_Backup = _IntValueL;
            _StringValue_Backup = _StringValue;
            SetFlag(ComStatusFlags.RESTORE);
        }

        /// <summary> Stellt den Inhalt des ComObjects durch StoreBackup() wieder her. </summary> 
        internal Boolean RestoreBackup() {
            // Writes the backing fields without going through the setters, so restoring raises no
            // CHANGED or HASVALUE flag. Returns false and changes nothing when no backup is
            // pending.
            if (HasFlag(ComStatusFlags.RESTORE)) {
                _IntValueH = _IntValueH_Backup;
                _IntValueL = _IntValueL_Backup;
                _StringValue = _StringValue_Backup;
                ClearFlag(ComStatusFlags.RESTORE);
                return (true);
            }
            return (false);
        }



        /**
        *   GetValue_Text: Gibt den Wert des ComObjects als Text mit Einheit aus.
        *
        *   Returns:  Wert und Einheit als Text
        *
        **/
        string GetValue_Text() {
            // GetUnit is called with its default, so the translatory unit is always appended. A
            // null or blank result becomes an empty string.
            String strValue = GetValue_String();
            String strUnit = GetUnit(OutUnitType);
            if (!string.IsNullOrWhiteSpace(strUnit))
                strValue = strValue + " " + strUnit;

            if (!string.IsNullOrWhiteSpace(strValue))
                return (strValue);
            return ("");
        }

        double GetValue_Double() {
            // Integer objects throw before the try, so these errors are not logged.
            if (OutVariableType == typeof(int)) {
                throw new Exception("GetValue_Double(): Trying to get ComObject that is an INT");
            }

            if (OutVariableType == typeof(uint)) {
                throw new Exception("GetValue_Double(): Trying to get ComObject that is an UINT");
            }
            try {
                // Reverse of the SCALEAOUT0/1 write in SetValue(double). AOUTRANGE and
                // AOUTRESOLUTION are read from the service on every call, and a raw value of 0
                // divides to infinity.
                if (this.RegisterType == RegisterType.Controller && (ID == ComObjectType.SCALEAOUT0 || ID == ComObjectType.SCALEAOUT1)) {
                    var unitFactor = GetUnitFactor();
                    var AOUTRANGE = Service.GetComObjectValue<double>(ComObjectType.AOUTRANGE);
                    var AOUTRESOLUTION = Service.GetComObjectValue<double>(ComObjectType.AOUTRESOLUTION);
                    return (AOUTRANGE / (IntValue * unitFactor * AOUTRESOLUTION) * 4294967295.0);
                }
                if (OutUnitType == ComUnitType.POSL || OutUnitType == ComUnitType.POSH) {
                    // GetValue_64 gives the value in units of the constant; for example, High 1
                    // and Low 0 with constant 2 give 2.0.
                    return (GetValue_64() * Service.TotalFeedConstant);
                }

                return (ConvertControllerINTToDoubleValue(OutUnitType, IntValue, 0, Service.TotalFeedConstant, Service.TorqueConstant));

            } catch (Exception e) {
                // Conversion errors are logged through the service with ArithmeticOverflow and
                // ReportToUser set, then rethrown wrapped.
                var errString = "GetValue_Double(): Conversion failed with FEEDCONSTANT: " + Service.TotalFeedConstant.ToString("0.0") + " and TorqueConstant: " + Service.TorqueConstant.ToString("0.0");
                Service.LogEvent(errString, (int)LogErrorCodes.ArithmeticOverflow, true, LogType.Error, e);
                throw new Exception(errString, e);
            }
        }

        String GetValue_String(int Decimals = -1) {
            // IPADDRESS objects format their packed word, so 167772161 gives 10.0.0.1. Other
            // string objects return the stored text, which may be null.
            if (OutVariableType == typeof(string)) {
                if (OutUnitType == ComUnitType.IPADDRESS) {
                    return (String.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}",
                        (IntValue >> 24) & 0xff, (IntValue >> 16) & 0xff, (IntValue >> 8) & 0xff, IntValue & 0xff));
                }
                return (StringValue);
            } else if (OutVariableType == typeof(int)) {
                return (Convert.ToString(GetValue_Int()));
            } else if (OutVariableType == typeof(uint)) {
                return (Convert.ToString(GetValue_UInt()));
            } else {
                var valueasdbl = GetValue_Double();
                // Decimals applies only to double objects and rounds away from zero before
                // formatting. Under the 0.0## and 0 formats a Decimals value above 3 has no
                // visible effect.
                if (Decimals > -1)
                    valueasdbl = Math.Round(valueasdbl, Decimals, System.MidpointRounding.AwayFromZero);

                //// *** Formatierungen für die Werte aus den Kommunikationstreiber *** ////
                switch (OutUnitType) {
                    // 0.0## shows one to three decimals: 2 gives 2.0, 2.5 gives 2.5 and 1.23456
                    // gives 1.235. POWER, RESISTANCE and PERCENT show whole numbers, and TEMP
                    // shows exactly one decimal.
                    case ComUnitType.TIME:
                        return (String.Format(CultureInfo.InvariantCulture, @"{0:0.0##}", valueasdbl));
                    case ComUnitType.SPEEDRPM:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.SPEEDMMS:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.SPEED:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.ACCEL:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.POS:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.POSH:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.POSL:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.ROTORANGLE:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.ROTORANGLE1000:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.GAIN:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.VOLT:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.CURRENT:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.CURRENTEFF:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.TORQUE:
                    case ComUnitType.TORQUEFEEDFORWARD:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.TORQUESCALE:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.POWER:
                    case ComUnitType.RESISTANCE:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0}", valueasdbl));
                    case ComUnitType.TEMP:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0}", valueasdbl));
                    case ComUnitType.TORQUECONSTANT:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.TORQUECHANGE:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                    case ComUnitType.PERCENT:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0}", valueasdbl));
                    case ComUnitType.FEEDCONSTANT:
                    case ComUnitType.FACTOR:
                        return (String.Format(CultureInfo.InvariantCulture, "{0:0.0##}", valueasdbl));
                }
                // Units without a format case use Convert.ToString, which follows the current
                // culture and shows full precision.
                return (Convert.ToString(valueasdbl));
            }
        }

        int GetValue_Int() {
            if (OutVariableType == typeof(uint)) {
                throw new Exception("GetValue_Int(): Trying to get ComObject that is an UINT");
            }

            if (OutVariableType == typeof(double)) {
                throw new Exception("GetValue_Int(): Trying to get ComObject that is a DOUBLE");
            }

            // POSH objects report the high word and all others the low word. String objects pass
            // both type checks and return the raw low word.
            if (OutUnitType != ComUnitType.POSH)
                return (IntValue);
            else
                return (IntValueH);
        }

        UInt32 GetValue_UInt() {
            if (OutVariableType == typeof(int)) {
                throw new Exception("GetValue_UInt(): Trying to get ComObject that is an INT");
            }

            if (OutVariableType == typeof(double)) {
                throw new Exception("GetValue_UInt(): Trying to get ComObject that is a DOUBLE");
            }

            // The int word is reinterpreted, so -1 reads as 4294967295.
            if (OutUnitType != ComUnitType.POSH)
                return ((UInt32)IntValue);
            else
                return ((UInt32)IntValueH);
        }

        double GetValue_64() {
            // The low word is cast to uint first so that it is zero-extended; a negative low word
            // would otherwise sign-extend and overwrite the high word. Example: High 0 and Low -1
            // give 4294967295 / 2^32 ≈ 0.99999999977.
            Int64 value = ((((long)IntValueH) << 32) | ((uint)IntValue));
            return (value / 4294967296.0);
        }

        public void WriteXml(XmlWriter writer) {
            // Writes only Type, ID and Value; Index, SubIndex and Datasize, which ReadXml accepts,
            // are not written. Value comes from ToString on the boxed result, so a double uses the
            // current culture's format, and SetValue(string) turns a decimal comma back into a
            // dot.
            writer.WriteStartElement("ComObject");
            writer.WriteAttributeString("Type", RegisterType.ToString());
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("Value", GetValue()?.ToString());
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader) {
            // The reader starts on the wrapper element. Read steps into it, and an empty wrapper
            // returns with nothing set.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;
            // Moves to the inner element whose attributes carry the data.
            reader.MoveToContent();

            // Read one element (or more in case of IXmlSerializable)...
            if (reader.HasAttributes) {
                string Type = reader.GetAttribute("Type");
                string comObjectID = reader.GetAttribute("ID");
                string value = reader.GetAttribute("Value");

                // The ID attribute may be the enum name that WriteXml writes or a number.
                this.ID = (ComObjectType)Enum.Parse(typeof(ComObjectType), comObjectID);

                // The comparison ignores case; an unknown Type leaves RegisterType unchanged.
                switch (Type.ToLower()) {
                    case "can":
                        this.RegisterType = RegisterType.CAN;
                        break;
                    case "controller":
                        this.RegisterType = RegisterType.Controller;
                        break;
                    case "profibus":
                        this.RegisterType = RegisterType.Profibus;
                        break;
                }

                // The string argument binds to SetValue(string), which parses according to the
                // OutVariableType set at construction; parsing errors propagate to the caller.
                SetValue(value);

                string indexstr = reader.GetAttribute("Index");
                string subindexstr = reader.GetAttribute("SubIndex");
                string datasizestr = reader.GetAttribute("Datasize");

                if (!String.IsNullOrWhiteSpace(indexstr) || !String.IsNullOrWhiteSpace(subindexstr)) {
                    // Index and SubIndex are hexadecimal. When either is present, the Index also
                    // replaces the ID parsed above.
                    this.Index = (Int16)Convert.ToInt32(indexstr, 16);
                    this.ID = ((ComObjectType)this.Index);

                    this.SubIndex = (Byte)Convert.ToInt32(subindexstr, 16);

                    if (!string.IsNullOrWhiteSpace(datasizestr)) {
                        // byte and word are kept mutually exclusive, and any other text clears
                        // both; a missing Datasize leaves the flags as they were.
                        switch (datasizestr.ToLower()) {
                            case "byte":
                                SetFlag(ComStatusFlags.DATASIZEBYTE);
                                ClearFlag(ComStatusFlags.DATASIZEWORD);
                                break;
                            case "word":
                                SetFlag(ComStatusFlags.DATASIZEWORD);
                                ClearFlag(ComStatusFlags.DATASIZEBYTE);
                                break;
                            default:
                                ClearFlag(ComStatusFlags.DATASIZEBYTE);
                                ClearFlag(ComStatusFlags.DATASIZEWORD);
                                break;
                        }
                    }
                }
                // Skip moves past the inner element, and ReadEndElement then consumes the
                // wrapper's end tag.
                reader.Skip();
            }

            reader.ReadEndElement();
        }

        public System.Xml.Schema.XmlSchema GetSchema() {
            // No schema is supplied; the XML shape is defined only by WriteXml and ReadXml.
            return (null);
        }

    }

}
