/*
 * Holds one value read from a controller communication object as a typed snapshot, together with
 * its metadata: unit, limits, index, subindex and data size. Create picks an int, uint, double or
 * string subclass from the source's OutVariableType and copies the source's metadata, typed value
 * and GetValueForController integer into it. Callers can read and write Value directly, or use the
 * untyped TValue, which routes through the subclass's GetValue and SetValue overrides. ToString
 * joins the formatted value with a unit label from GetUnit. The ConvertValue methods change units
 * by passing a value through the controller integer representation.
 */
using System;
using System.Globalization;

namespace item.ControllerCore
{
    public abstract class ComObjectValue
    {
        /// <summary>
        /// Set only by Create. The instance ConvertValue reads the feed and torque constants from
        /// it, so an instance built with a plain constructor has no Service to convert with.
        /// </summary>
        private ControllerCore Service;
        public abstract string GetValue_String();
        public abstract T GetValue<T>();
        public abstract object GetValue();
        public abstract void SetValue(object value);

        /// <summary>
        /// Untyped access for generic callers. The getter boxes Value, and the setter requires the
        /// boxed type to match the subclass exactly: assigning a boxed long to an int object
        /// throws.
        /// </summary>
        public object TValue { get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Filled by Create from GetValueForController and kept apart from Value. Changing Value
        /// later does not update it, so the instance ConvertValue works from the number captured at
        /// creation.
        /// </summary>
        public int UValue { get; set; }
        public string Name => ID.ToString();
        public Type VariableType { get; protected set; }

        public double MinValue { get; protected set; }
        public double MaxValue { get; protected set; }
        public double iMinValue { get; protected set; }
        public double iMaxValue { get; protected set; }
        public ComObjectType ID { get; protected set; } = ComObjectType.VARIABLE;
        public ComObjectType PointerID { get; protected set; } = ComObjectType.VARIABLE;
        public ComUnitType UnitType { get; protected set; } = ComUnitType.NONE;
        public short Index { get; protected set; }
        public byte SubIndex { get; protected set; }
        /// <summary>
        /// Create overwrites this default from the source flags. DATASIZEBYTE is checked before
        /// DATASIZEWORD, and DWord is used when neither flag is set.
        /// </summary>
        public DataSize Size { get; protected set; } = DataSize.DWord;

        /// <summary>
        /// The unit comes from GetUnit with translational motion, so POS is labelled in millimetres
        /// and not revolutions. For example, "12.5" with unit TIME becomes "12.5" followed by a
        /// space and the translated millisecond label. When both the value text and the unit are
        /// blank, the result is "" and not null.
        /// </summary>
        public override string ToString()
        { 

            var str = GetValue_String();
            var unit = GetUnit(UnitType, true);
            if (!string.IsNullOrWhiteSpace(unit))
                str += " " + unit;
            if (!string.IsNullOrWhiteSpace(str))
                return str;
            return "";
        }
        /// <summary>
        /// Units that have a fixed symbol, such as V, A, Nm or %, are returned as literals, and the
        /// rest go through the translation engine. The flag only affects POS, POSL, POSH, SPEED and
        /// ACCEL; it picks between linear and rotary labels. Unit types with no case, for example
        /// GAIN, FACTOR or IPADDRESS, return null, which ToString treats as "no unit".
        /// </summary>
        public static string GetUnit(ComUnitType Type, bool MotionIsTranslatorisch = true)
        {
            switch (Type)
            {
                case ComUnitType.TIME:
                    return Translate("Unit_Milliseconds");
                case ComUnitType.SPEEDRPM:
                    return Translate("Unit_RevolutionsPerMinute");
                case ComUnitType.SPEEDMMS:
                    return Translate("Unit_MillimetersPerSecond");
                case ComUnitType.POS:
                case ComUnitType.POSL:
                case ComUnitType.POSH:
                    return MotionIsTranslatorisch ? Translate("Unit_Millimeters") : Translate("Unit_Revolutions");
                case ComUnitType.SPEED:
                    return MotionIsTranslatorisch ? Translate("Unit_MillimetersPerSecond") : Translate("Unit_RevolutionsPerMinute");
                case ComUnitType.ACCEL:
                    return MotionIsTranslatorisch ? Translate("Unit_MillimetersPerSecondSquared") : Translate("Unit_RevolutionsPerMinuteSeconds");
                case ComUnitType.ROTORANGLE:
                    return "°";
                case ComUnitType.ROTORANGLE1000:
                    return Translate("Unit_Millimeters");
                case ComUnitType.VOLT:
                    return "V";
                case ComUnitType.CURRENT:
                    return "A";
                case ComUnitType.CURRENTEFF:
                    return "A";
                case ComUnitType.TORQUE:
                    return "Nm";
                case ComUnitType.TORQUEFEEDFORWARD:
                    return Translate("Unit_TorqueFeedForward");
                case ComUnitType.TORQUESCALE:
                    return Translate("Unit_NewtonMetersPerVolt");
                case ComUnitType.POWER:
                    return "W";
                case ComUnitType.RESISTANCE:
                    return "Ohm";
                case ComUnitType.TEMP:
                    return "°C";
                case ComUnitType.FEEDCONSTANT:
                    return Translate("Unit_MillimetersPerRevolution");
                case ComUnitType.TORQUECONSTANT:
                    return Translate("Unit_NewtonMetersPerAmpere");
                case ComUnitType.TORQUECHANGE:
                    return Translate("Unit_NewtonMetersPerSecond");
                case ComUnitType.PERCENT:
                    return "%";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The result depends on the translation engine's current language, so the same unit can
        /// produce different text over a session.
        /// </summary>
        private static string Translate(string text)
        {
            return Translation.TranslationEngine.Engine.TranslateString(text);
        }


        #region Static Section

        /// <summary>
        /// Dispatches on exact Type equality, so a subtype or any other type, such as long or bool,
        /// reaches the final throw. The four branches copy the same metadata and differ only in the
        /// subclass and in the type argument of GetValue.
        /// </summary>
        internal static ComObjectValue Create(ComObject source, ControllerCore _Service)
        {
            if (source.OutVariableType == typeof(int))
            {
                // Object initializers run after the parameterless constructor, so the VariableType
                // chosen by the constructor is replaced here by source.OutVariableType.
                return new ComObject_INT() 
                { 
                    Service = _Service, 
                    ID = source.ID, 
                    PointerID = source.PointerID,
                    UnitType = source.OutUnitType, 
                    VariableType = source.OutVariableType, 
                    MinValue = source.MinValue, 
                    MaxValue = source.MaxValue, 
                    iMinValue = source.iMinValue, 
                    iMaxValue = source.iMaxValue, 
                    Value = source.GetValue<int>(-1), 
                    UValue = source.GetValueForController(), 
                    Index = source.Index, 
                    SubIndex = source.SubIndex,
                    Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord),
                };
            }
            else if (source.OutVariableType == typeof(uint))
            {
                return new ComObject_UINT()
                {
                    Service = _Service,
                    ID = source.ID,
                    PointerID = source.PointerID,
                    UnitType = source.OutUnitType,
                    VariableType = source.OutVariableType,
                    MinValue = source.MinValue,
                    MaxValue = source.MaxValue,
                    iMinValue = source.iMinValue,
                    iMaxValue = source.iMaxValue,
                    Value = source.GetValue<uint>(-1),
                    UValue = source.GetValueForController(),
                    Index = source.Index,
                    SubIndex = source.SubIndex,
                    Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord),
                };
            }
            else if (source.OutVariableType == typeof(double))
            {
                return new ComObject_DOUBLE() 
                { 
                    Service = _Service, 
                    ID = source.ID, 
                    PointerID = source.PointerID,
                    UnitType = source.OutUnitType, 
                    VariableType = source.OutVariableType, 
                    MinValue = source.MinValue, 
                    MaxValue = source.MaxValue, 
                    iMinValue = source.iMinValue, 
                    iMaxValue = source.iMaxValue, 
                    Value = source.GetValue<double>(-1), 
                    UValue = source.GetValueForController(),
                    Index = source.Index, 
                    SubIndex = source.SubIndex, 
                    Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord), 
                };
            }
            else if (source.OutVariableType == typeof(string))
            {
                return new ComObject_STRING() 
                { 
                    Service = _Service, 
                    ID = source.ID, 
                    PointerID = source.PointerID,
                    UnitType = source.OutUnitType, 
                    VariableType = source.OutVariableType, 
                    MinValue = source.MinValue, 
                    MaxValue = source.MaxValue,
                    iMinValue = source.iMinValue, 
                    iMaxValue = source.iMaxValue, 
                    Value = source.GetValue<string>(-1), 
                    UValue = source.GetValueForController(),
                    Index = source.Index, 
                    SubIndex = source.SubIndex,
                    Size = source.HasFlag(ComStatusFlags.DATASIZEBYTE) ? DataSize.Byte : (source.HasFlag(ComStatusFlags.DATASIZEWORD) ? DataSize.Word : DataSize.DWord),
                };
            }
            else
                throw new Exception("ComObjectValue.CreateInvalid: Invalid OutVariableType: " + source.OutVariableType.ToString());
        }
        /// <summary>
        /// Converts in two steps: first to the controller integer for the From unit, then back to a
        /// double in the To unit. The result is limited to what that integer can represent. With
        /// the default constants of 1, no feed or torque scaling is applied.
        /// </summary>
        public static double ConvertValue(ComUnitType From, ComUnitType To, double Value, double TotalFeedConstant = 1, double TorqueConstant = 1)
        {
            int IntValue = ComObject.ConvertDoubleToControllerINT(From, Value, TotalFeedConstant, TorqueConstant);
            return ComObject.ConvertControllerINTToDoubleValue(To, IntValue, 0, TotalFeedConstant, TorqueConstant);
        }
        /// <summary>
        /// Same conversion as the overload above, but it takes the feed and torque constants from
        /// the given controller, which therefore must not be null.
        /// </summary>
        public static double ConvertValue(ComUnitType From, ComUnitType To, double Value, ControllerCore Service)
        {
            int IntValue = ComObject.ConvertDoubleToControllerINT(From, Value, Service.TotalFeedConstant, Service.TorqueConstant);
            return ComObject.ConvertControllerINTToDoubleValue(To, IntValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);
        }
        /// <summary>
        /// Converts the stored UValue into the To unit using this object's Service. It needs an
        /// instance created through Create, and it ignores any later change to Value.
        /// </summary>
        public double ConvertValue(ComUnitType To)
        {
            return ComObject.ConvertControllerINTToDoubleValue(To, UValue, 0, Service.TotalFeedConstant, Service.TorqueConstant);
        }
        #endregion
    }
    /// <summary>
    /// Signed 32-bit value that can also be accessed by byte or by bit. Byte1 is the least
    /// significant byte and Byte4 the most significant.
    /// </summary>
    public class ComObject_INT : ComObjectValue
    {
        public int Value { get; set; }
        public byte Byte1
        {
            get { return GetByte(0); }
            set { SetByte(0, value); }
        }
        public byte Byte2
        {
            get { return GetByte(1); }
            set { SetByte(1, value); }
        }
        public byte Byte3
        {
            get { return GetByte(2); }
            set { SetByte(2, value); }
        }
        public byte Byte4
        {
            get { return GetByte(3); }
            set { SetByte(3, value); }
        }
        /// <summary>
        /// Reads or writes a single bit of Value. For example, with Value 5, this[0] and this[2]
        /// are true and this[1] is false. C# masks the shift count to its low five bits, so index
        /// 32 acts like index 0. Setting bit 31 makes Value negative.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                return ((Value & (1 << index)) != 0);
            }
            set
            {
                if (!value)
                    Value &= ~(1 << index);
                else
                    Value |= 1 << index;
            }
        }
        /// <summary>
        /// Runs before any object initializer. UnitType still holds its default at this point, so
        /// the check sees NONE unless a derived constructor changes it.
        /// </summary>
        public ComObject_INT()
        {
            if (UnitType == ComUnitType.IPADDRESS)
                VariableType = typeof(string);
            else
                VariableType = typeof(int);
        }
        public override string GetValue_String()
        {
            if (UnitType == ComUnitType.IPADDRESS)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}", (Value >> 24) & 0xFF, (Value >> 16) & 0xFF, (Value >> 8) & 0xFF, Value & 0xFF);
            }
            else
                return Value.ToString();
        }
        /// <summary>
        /// No conversion is attempted. The type argument must be int exactly, so
        /// GetValue&lt;long&gt; throws even though an int would widen.
        /// </summary>
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(int))
            {
                return (T)(object)Value;
            }
            else
                throw new Exception("Wrong variable type. It is a ComObject_INT: " + ID.ToString());
        }
        public override object GetValue()
        {
            return Value;
        }
        /// <summary>
        /// Unboxing needs a boxed int. A boxed short, a boxed long or a null all fail, and the
        /// original exception is replaced by a general one that names the object ID.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                Value = (int)value;
            }
            catch (Exception)
            {
                throw new Exception("Can't convert. It is a ComObject_INT: " + ID.ToString());
            }
        }

        #region Bytes

        private void ValidateIndex(int index)
        {
            if (index < 0 || index > 3)
                throw new Exception("Invalid index! Valid indices for bytes are between 0 and 3.");
        }

        /// <summary>
        /// Shifts the wanted byte down and masks it. For example, Value 0x12345678 with index 1
        /// gives 0x56.
        /// </summary>
        public byte GetByte(int index)
        {
            ValidateIndex(index);

            return (byte)((Value >> (index * 8)) & 0XFF);
        }
        /// <summary>
        /// Clears the target byte with the inverted mask, then ORs in the new byte. With Value
        /// 0x12345678, index 0 and value 0xAB, the result is 0x123456AB. Writing 0x80 or more into
        /// index 3 sets the sign bit.
        /// </summary>
        public void SetByte(int index, byte value)
        {
            ValidateIndex(index);

            int mask = 0xFF << (index * 8);
            Value = (Value & ~mask) | (value << (index * 8));
        }

        #endregion
    }
    /// <summary>
    /// Unsigned twin of ComObject_INT, with the same byte order and bit layout. Values at or above
    /// 2^31 stay positive here.
    /// </summary>
    public class ComObject_UINT : ComObjectValue
    {
        public uint Value { get; set; }
        public byte Byte1
        {
            get { return GetByte(0); }
            set { SetByte(0, value); }
        }
        public byte Byte2
        {
            get { return GetByte(1); }
            set { SetByte(1, value); }
        }
        public byte Byte3
        {
            get { return GetByte(2); }
            set { SetByte(2, value); }
        }
        public byte Byte4
        {
            get { return GetByte(3); }
            set { SetByte(3, value); }
        }
        /// <summary>
        /// In the getter, the int mask and the uint value are widened to long. Bit 31 still tests
        /// correctly, because the sign-extended high bits of the mask meet zeros in Value.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                return ((Value & (1 << index)) != 0);
            }
            set
            {
                // The mask is cast to uint before combining, so clearing or setting bit 31 stays
                // within uint arithmetic.
                if (!value)
                    Value &= ~(uint)(1 << index);
                else
                    Value |= (uint)(1 << index);
            }
        }
        public ComObject_UINT()
        {
            if (UnitType == ComUnitType.IPADDRESS)
                VariableType = typeof(string);
            else
                VariableType = typeof(uint);
        }
        public override string GetValue_String()
        {
            if (UnitType == ComUnitType.IPADDRESS)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:D}.{1:D}.{2:D}.{3:D}", (Value >> 24) & 0xFF, (Value >> 16) & 0xFF, (Value >> 8) & 0xFF, Value & 0xFF);
            }
            else
                return Value.ToString();
        }
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(uint))
            {
                return (T)(object)Value;
            }
            else
                throw new Exception("Wrong variable type. It is a ComObject_UINT: " + ID.ToString());
        }
        public override object GetValue()
        {
            return Value;
        }
        /// <summary>
        /// Unboxing needs a boxed uint exactly, so a boxed int, even a positive one, throws the
        /// wrapped exception.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                Value = (uint)value;
            }
            catch (Exception)
            {
                throw new Exception("Can't convert. It is a ComObject_UINT: " + ID.ToString());
            }
        }

        #region Bytes

        private void ValidateIndex(int index)
        {
            if (index < 0 || index > 3)
                throw new Exception("Invalid index! Valid indices for bytes are between 0 and 3.");
        }

        public byte GetByte(int index)
        {
            ValidateIndex(index);

            return (byte)((Value >> (index * 8)) & 0XFF);
        }
        public void SetByte(int index, byte value)
        {
            ValidateIndex(index);

            int mask = 0xFF << (index * 8);
            // Value & ~mask mixes uint and int, so C# evaluates it as long. The cast back to uint
            // keeps the low 32 bits, and the result matches the int version bit for bit.
            Value = (uint)(Value & ~mask) | ((uint)value << (index * 8));
        }

        #endregion
    }
    /// <summary>
    /// Floating-point value whose text form depends on its unit type.
    /// </summary>
    public class ComObject_DOUBLE : ComObjectValue
    {
        public double Value { get; set; }
        public ComObject_DOUBLE()
        {
            VariableType = typeof(double);
        }

        /// <summary>
        /// "0.0##" keeps at least one and at most three decimals: 3 gives "3.0", and 1.23456 gives
        /// "1.235". VOLT, TORQUE, TORQUEFEEDFORWARD, FEEDCONSTANT and FACTOR always show three
        /// decimals. POWER, RESISTANCE and PERCENT round to whole numbers, and TEMP shows one
        /// decimal.
        /// </summary>
        public override string GetValue_String()
        {
            switch (UnitType)
            {
                case ComUnitType.TIME:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.SPEEDRPM:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.SPEEDMMS:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.SPEED:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.ACCEL:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POS:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POSH:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POSL:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.ROTORANGLE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.ROTORANGLE1000:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.GAIN:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.VOLT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value);
                case ComUnitType.CURRENT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.CURRENTEFF:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.TORQUE:
                case ComUnitType.TORQUEFEEDFORWARD:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value);
                case ComUnitType.TORQUESCALE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.POWER:
                case ComUnitType.RESISTANCE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", Value);
                case ComUnitType.TEMP:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", Value);
                case ComUnitType.TORQUECONSTANT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.TORQUECHANGE:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", Value);
                case ComUnitType.PERCENT:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", Value);
                case ComUnitType.FEEDCONSTANT:
                case ComUnitType.FACTOR:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", Value);
                default:
                    // Unlike the cases above, this uses the current culture, so the decimal
                    // separator can differ between machines.
                    return Convert.ToString(Value);
            }
        }
        /// <summary>
        /// The type argument must be double exactly; asking for float or decimal throws.
        /// </summary>
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(double))
            {
                return (T)(object)Value;
            }
            else
                throw new Exception("Wrong variable type. It is a ComObject_DOUBLE: " + ID.ToString());
        }
        public override object GetValue()
        {
            return Value;
        }
        /// <summary>
        /// Unboxing needs a boxed double, so a boxed int such as 5 throws instead of converting to
        /// 5.0.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                Value = (double)value;
            }
            catch (Exception)
            {
                throw new Exception("Can't convert. It is a ComObject_DOUBLE: " + ID.ToString());
            }
        }
    }
    /// <summary>
    /// Text value. Its metadata limits are copied by Create like those of the other subclasses.
    /// </summary>
    public class ComObject_STRING : ComObjectValue
    {
        public string Value { get; set; }
        public ComObject_STRING()
        {
            VariableType = typeof(string);
        }

        /// <summary>
        /// Can return null; ToString turns a null with no unit into "".
        /// </summary>
        public override string GetValue_String()
        {
            return Value;
        }
        public override T GetValue<T>()
        {
            if (typeof(T) == typeof(string))
            {
                return (T)(object)Value;
            }
            else
                throw new Exception("Wrong variable type. It is a ComObject_STRING: " + ID.ToString());
        }
        public override object GetValue()
        {
            return Value;
        }
        /// <summary>
        /// Casting null to string succeeds, so SetValue(null) stores null. Any non-string object
        /// throws the wrapped exception.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                Value = (string)value;
            }
            catch (Exception)
            {
                throw new Exception("Can't convert. It is a ComObject_STRING: " + ID.ToString());
            }
        }
    }
}
