/*
 * Handles a controller's product data: it reads configuration objects, fills zero scaling ratios
 * with defaults, packs text into 32-bit words and back, turns feed constants into integer
 * fractions, and loads catalog data from embedded XML and files. Component data for a motor,
 * gearbox or linear unit is applied in one of two ways: locally through Set or SetValue, or to the
 * device through WriteComObject. After a component changes, the speed limits and maximum current
 * are recomputed from CurrentMotor, CurrentILMU, CurrentGearbox and TotalFeedConstant, copied back
 * into CurrentMotor, and the matching changed event is raised. Strings travel as ASCII packed four
 * bytes per integer, first character in the most significant byte.
 */
using item.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Read / Check / Compare

        /// <summary>
        /// Reads configuration objects from the device, filtered by Flags. A Flags value of 0 means
        /// no filter; otherwise an object must pass HasFlag(Flags). The commissioning status object
        /// is skipped inside the loop and read once after it, so it is fetched after all others
        /// even when Flags would have filtered it out.
        /// </summary>
        private void ReadAllComObjectsFromController(ComStatusFlags Flags)
        {
            foreach (ComObject item in ComObjects.Values)
            {
                if (item.ID == ComObjectType.INBETRIEBNAHMESTATUSITEM) continue;
                // Ids from BISSCLOCKDIVISOR to BISSTIMEOUT, inclusive in enum order, are never
                // read here.
                if (item.ID >= ComObjectType.BISSCLOCKDIVISOR && item.ID <= ComObjectType.BISSTIMEOUT) continue;
                if (!item.HasFlag(Flags) && Flags != 0) continue;
                // Only objects with a nonzero Index that are neither write-only nor marked no-read
                // are read directly. The two branches below handle the serial number and the
                // device name, which are assembled differently.
                if (item.Index != 0 && !item.HasFlag(ComStatusFlags.WRITEONLY) && !item.HasFlag(ComStatusFlags.NOREAD))
                    ReadComObjectFromController_Internal(item.ID);
                else if (item.ID == ComObjectType.FSMSERIALNR)
                {
                    // The serial number is not read as one value. It is built by ReadASCIIObject
                    // from three consecutive ids starting at FSMSERIALNRHI, and the changed event
                    // is raised here explicitly.
                    item.SetValue(ReadASCIIObject(ComObjectType.FSMSERIALNRHI), false);
                    RaiseComObjectChangedEvent(item);
                } else if (item.ID == ComObjectType.PROFINETDEVICENAME)
                {
                    // VALID is cleared before the name is read again, then listeners are notified.
                    item.ClearFlag(ComStatusFlags.VALID);
                    ReadComObjectFromController_Internal(item.ID);
                    RaiseComObjectChangedEvent(item);
                }
            }
            ReadComObjectFromController_Internal(ComObjectType.INBETRIEBNAHMESTATUSITEM);
        }

        /// <summary>
        /// Makes sure scaling ratios and the torque constant are not zero by filling in defaults:
        /// position 1/100, speed 60/100, acceleration 60/100 and torque constant 1. A ratio is
        /// reset as a whole when either half is zero. When connected, the defaults are written to
        /// the device; otherwise only the local objects change.
        /// </summary>
        private void CheckObjects()
        {
            // fill missing fields
            if (ComObjects[ComObjectType.POSDIVISOR].GetValue<uint>(-1) == 0u || ComObjects[ComObjectType.POSNUMERATOR].GetValue<int>(-1) == 0)
            {
                // Example: a divisor of 0 with a numerator of 5 resets both values to 1 and 100,
                // not just the divisor.
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.POSNUMERATOR, 1);
                    WriteComObject(ComObjectType.POSDIVISOR, 100);
                }
                else
                {
                    ComObjects[ComObjectType.POSNUMERATOR].SetValue(1, false);
                    ComObjects[ComObjectType.POSDIVISOR].SetValue(100, false);
                }
            }
            if (ComObjects[ComObjectType.SPEEDDIVISOR].GetValue<uint>(-1) == 0u || ComObjects[ComObjectType.SPEEDNUMERATOR].GetValue<int>(-1) == 0)
            {
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.SPEEDNUMERATOR, 60);
                    WriteComObject(ComObjectType.SPEEDDIVISOR, 100);
                }
                else
                {
                    ComObjects[ComObjectType.SPEEDNUMERATOR].SetValue(60, false);
                    ComObjects[ComObjectType.SPEEDDIVISOR].SetValue(100, false);
                }
            }
            if (ComObjects[ComObjectType.ACCELDIVISOR].GetValue<uint>(-1) == 0u || ComObjects[ComObjectType.ACCELNUMERATOR].GetValue<int>(-1) == 0)
            {
                if (IsConnected)
                {
                    WriteComObject(ComObjectType.ACCELNUMERATOR, 60);
                    WriteComObject(ComObjectType.ACCELDIVISOR, 100);
                }
                else
                {
                    ComObjects[ComObjectType.ACCELNUMERATOR].SetValue(60, false);
                    ComObjects[ComObjectType.ACCELDIVISOR].SetValue(100, false);
                }
            }
            // This is an exact comparison with 0, so any nonzero torque constant, however small,
            // is kept.
            if (ComObjects[ComObjectType.TORQUECONSTANT].GetValue<double>(-1) == 0d)
            {
                if (IsConnected)
                    WriteComObject(ComObjectType.TORQUECONSTANT, (double)1);
                else
                    ComObjects[ComObjectType.TORQUECONSTANT].SetValue(1d, false);
            }

            // Both calls on each line below read from the device. The receiver expression for
            // SCALEAOUTn is evaluated first, then FUNCTIONAOUTn, and the uint value of
            // FUNCTIONAOUTn sets the unit type on the scale object.
            if (IsConnected)
            {
                // Read Analog Unit Types
                ReadComObjectFromController_Internal(ComObjectType.SCALEAOUT0).SetAnalogUnitType(ReadComObjectFromController_Internal(ComObjectType.FUNCTIONAOUT0).GetValue<uint>(-1));
                ReadComObjectFromController_Internal(ComObjectType.SCALEAOUT1).SetAnalogUnitType(ReadComObjectFromController_Internal(ComObjectType.FUNCTIONAOUT1).GetValue<uint>(-1));
            }
        }

        /// <summary>
        /// The comparison is a full re-read through ReadAllComObjectsFromController_Internal;
        /// nothing is compared inside this method.
        /// </summary>
        private void CompareConfigurationObjects()
        {
            ReadAllComObjectsFromController_Internal();
        }

        #endregion

        #region Product Data

        /// <summary>
        /// Reads the 12-character user name stored across three 32-bit objects. Each value is
        /// unpacked most significant byte first, so the array order matches the character order.
        /// Replace removes every NUL byte, including any inside the name. The same text is stored
        /// on all three objects and cached in _Name. If any of the three reads returns null,
        /// nothing changes.
        /// </summary>
        private void ReadILMUIdentification()
        {
            ComObject namePart1 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME1);
            ComObject namePart2 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME2);
            ComObject namePart3 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME3);
            if (namePart1 != null && namePart2 != null && namePart3 != null)
            {
                byte[] array = new byte[12];
                int value = namePart1.GetValue<int>(-1);
                // Example: the value 0x41420000 gives the bytes 41 42 00 00, which decode to "AB"
                // once the NULs are removed.
                array[0] = (byte)(value >> 24);
                array[1] = (byte)(value >> 16);
                array[2] = (byte)(value >> 8);
                array[3] = (byte)value;
                value = namePart2.GetValue<int>(-1);
                array[4] = (byte)(value >> 24);
                array[5] = (byte)(value >> 16);
                array[6] = (byte)(value >> 8);
                array[7] = (byte)value;
                value = namePart3.GetValue<int>(-1);
                array[8] = (byte)(value >> 24);
                array[9] = (byte)(value >> 16);
                array[10] = (byte)(value >> 8);
                array[11] = (byte)value;
                ASCIIEncoding encoding = new ASCIIEncoding();
                string text = encoding.GetString(array).Replace("\0", "");
                namePart1.SetValue(text, false);
                namePart2.SetValue(text, false);
                namePart3.SetValue(text, false);
                _Name = text;
            }
        }

        /// <summary>
        /// Writes a name of at most 12 characters. Blank or whitespace-only names are ignored and
        /// longer names are truncated. Each of the three objects receives one packed word, or 0
        /// when the name has fewer words, so a shorter name overwrites old trailing words. Example:
        /// "MOTOR1" has 6 bytes, padded to 8, which gives two words, and ILMUNAME3 receives 0. The
        /// local objects then all hold the full name, and a single changed event is raised for
        /// ILMUNAME1.
        /// </summary>
        private void WriteILMUIdentification(string Name)
        {
            if (string.IsNullOrWhiteSpace(Name)) return;
            int[] array;
            if (Name.Length > 12) Name = Name.Substring(0, 12);
            array = ConvertToIntegerArray(Name);
            if (array.Length != 0) WriteComObject(ComObjects[ComObjectType.ILMUNAME1], array[0]);
            else WriteComObject(ComObjects[ComObjectType.ILMUNAME1], 0);
            if (array.Length > 1) WriteComObject(ComObjects[ComObjectType.ILMUNAME2], array[1]);
            else WriteComObject(ComObjects[ComObjectType.ILMUNAME2], 0);
            if (array.Length > 2) WriteComObject(ComObjects[ComObjectType.ILMUNAME3], array[2]);
            else WriteComObject(ComObjects[ComObjectType.ILMUNAME3], 0);
            Get(ComObjectType.ILMUNAME1).SetValue(Name, false);
            Get(ComObjectType.ILMUNAME2).SetValue(Name, false);
            Get(ComObjectType.ILMUNAME3).SetValue(Name, false);
            RaiseComObjectChangedEvent(ComObjectType.ILMUNAME1);
        }

        /// <summary>
        /// Packs ASCII text into 32-bit words. The bytes are zero-padded to a multiple of four,
        /// each 4-byte group is reversed, and the result is copied into ints in machine byte order.
        /// On a little-endian machine the first character lands in the most significant byte, which
        /// matches the unpacking in ReadILMUIdentification. Example: "AB" becomes 41 42 00 00,
        /// reversed to 00 00 42 41, read as 0x41420000. An empty string gives an empty array.
        /// Characters outside ASCII become '?' under Encoding.ASCII.
        /// </summary>
        private int[] ConvertToIntegerArray(string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            // Rounds up to whole words: 5 bytes gives Ceiling(1.25) * 4 = 8.
            int paddedLength = (int)Math.Ceiling((double)bytes.Length / 4.0) * 4;
            Array.Resize(ref bytes, paddedLength);
            ReverseByteOrder(bytes);
            int[] array = new int[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
            return array;
        }

        /// <summary>
        /// Reverses each 4-byte group in place. The length must be a multiple of four, or
        /// Array.Reverse throws on the last group. Both callers meet this, one by padding and the
        /// other by passing the bytes of an int array.
        /// </summary>
        private void ReverseByteOrder(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 4)
            {
                Array.Reverse(bytes, i, 4);
            }
        }

        /// <summary>
        /// Reads three consecutive 32-bit integer values and interprets them as a string with 10 chars.
        /// </summary>
        /// <param name="ObjectHigh"> The first ComObject id to read from (from hight to low). </param>
        /// <returns> The string interpreted from the value. <c>null</c> indicates an error. </returns>
        private string ReadASCIIObject(ComObjectType ObjectHigh)
        {
            // ObjectHigh + 1 and ObjectHigh + 2 rely on the three ids being consecutive in the
            // enum.
            ComObject part1 = ReadComObjectFromController_Internal(ObjectHigh);
            ComObject part2 = ReadComObjectFromController_Internal(ObjectHigh + 1);
            ComObject part3 = ReadComObjectFromController_Internal(ObjectHigh + 2);
            if (part1 != null && part2 != null && part3 != null)
            {
                // Only 10 bytes are used: the third word contributes just its two low-order bytes,
                // and its top two are dropped. Unlike ReadILMUIdentification, NUL bytes are kept
                // in the returned string.
                byte[] array = new byte[10];
                int value = part1.GetValue<int>(-1);
                array[0] = (byte)(value >> 24);
                array[1] = (byte)(value >> 16);
                array[2] = (byte)(value >> 8);
                array[3] = (byte)value;
                value = part2.GetValue<int>(-1);
                array[4] = (byte)(value >> 24);
                array[5] = (byte)(value >> 16);
                array[6] = (byte)(value >> 8);
                array[7] = (byte)value;
                value = part3.GetValue<int>(-1);
                array[8] = (byte)(value >> 8);
                array[9] = (byte)value;
                ASCIIEncoding encoding = new ASCIIEncoding();
                return encoding.GetString(array);
            }
            return null;
        }

        /// <summary>
        /// Reverses ConvertToIntegerArray. It copies the ints to bytes in machine order, reverses
        /// each 4-byte group back into character order, and stops at the first zero byte. Example:
        /// 0x41420000 gives 41 42 00 00, which decodes to "AB". If the first byte is zero, the
        /// result is an empty string.
        /// </summary>
        private string ConvertToString(int[] data)
        {
            var dataLength = Buffer.ByteLength(data);
            var bytes = new byte[dataLength];
            Buffer.BlockCopy(data, 0, bytes, 0, dataLength);
            ReverseByteOrder(bytes);
            var name = bytes.TakeWhile(x => x != 0).ToArray();
            return Encoding.ASCII.GetString(name);
        }

        /// <summary>
        /// Writes a device name into an indexed data object, one packed word per index. At most
        /// Min(pointer MaxValue, 60) words are written. A zero word is written and then ends the
        /// loop, so it acts as the terminator that ReadProfinetDevicename stops at. Example: "ABCD"
        /// packs into one word, so index 0 gets that word and index 1 gets 0. A name that fills
        /// every slot gets no terminator. Afterwards the local PROFINETDEVICENAME object is updated
        /// and events are raised for it and for dataId.
        /// </summary>
        private void WriteProfinetDevicename(ComObjectType pointerId, ComObjectType dataId, string value)
        {
            var pointerObject = ReadComObjectFromController_Internal(pointerId);
            var maxLength = Math.Min((int)pointerObject.MaxValue, 60);
            var intValues = ConvertToIntegerArray(value);
            for (int i = 0; i < maxLength; i++)
            {
                int data = i < intValues.Length ? intValues[i] : 0;
                WriteComObject(pointerId, i, dataId, data);
                if (data == 0)
                    break;
            }
            Get(ComObjectType.PROFINETDEVICENAME).SetValue(value, false);
            RaiseComObjectChangedEvent(ComObjectType.PROFINETDEVICENAME);
            RaiseComObjectChangedEvent(dataId);
        }

        /// <summary>
        /// Reads words by index until a zero word or the end of the buffer, then decodes them with
        /// ConvertToString. The buffer holds Max(pointer MaxValue, 60) words, so at least 60. Words
        /// after the first zero stay 0, and the decoded text ends at the first zero byte anyway.
        /// </summary>
        private string ReadProfinetDevicename(ComObjectType pointerId, ComObjectType dataId)
        {
            var pointerObject = ReadComObjectFromController_Internal(pointerId);
            var maxLength = Math.Max((int)pointerObject.MaxValue, 60);
            var accuData = new int[maxLength];
            for (int i = 0; i < accuData.Length; i++)
            {
                accuData[i] = this.GetComObjectValue<int>(pointerId, i, dataId);
                if (accuData[i] == 0)
                    break;
            }
            return ConvertToString(accuData);
        }

        #endregion

        #region Calculation Functions

        /// <summary>
        /// Reduces both values to their smallest form while keeping the ratio.
        /// </summary>
        private static void Reduce(ref int Num, ref uint Div)
        {
            // Common factors of 2 are removed first, so the loop below only needs odd divisors.
            // Example: 12/8 becomes 6/4 and then 3/2.
            while ((Num % 2) == 0 && Div % 2 == 0)
            {
                Num = Num / 2;
                Div = Div / 2;
            }
            // Math.Min takes both values as long here. A negative Num makes stop negative, so the
            // odd loop is skipped and only factors of 2 are removed, e.g. -12/8 becomes -3/2.
            int stop = (int)Math.Min(Num, Div);
            // Odd trial divisors up to stop are tried. stop is divided down together with the
            // pair so the bound tightens as factors are removed. Example: 25/10 has no common
            // factor 2 and becomes 5/2 at divisor 5.
            for (int i = 3; i <= stop; i += 2)
            {
                while (Num % i == 0 && Div % i == 0)
                {
                    Num = Num / i;
                    Div = Div / (uint)i;
                    stop = stop / i;
                }
            }
        }

        /// <summary>
        /// Builds the CAN feed divisor as 1 × factor × CANAbtrieb × Decimals. The factor depends on
        /// the PositionUnits code: 65536 for 192, 1 for 193, 360 for 65, and FeedConstant for 1 and
        /// 2. Any other code returns 1. Example: code 65 with CANAbtrieb 2 and Decimals 1000 gives
        /// 720000. For codes 1 and 2 the double product is first truncated to int, and the long
        /// result is cast to uint at the end.
        /// </summary>
        private static uint GetCANDivisor(int PositionUnits, uint CANAbtrieb, int Decimals, double FeedConstant)
        {
            long div = 1;

            switch (PositionUnits)
            {
                case 192:
                    div = (div * 65536 * CANAbtrieb) * Decimals;
                    break;
                case 193:
                    div = (div * CANAbtrieb) * Decimals;
                    break;
                case 65:
                    div = (div * 360 * CANAbtrieb) * Decimals;
                    break;
                case 1:
                    div = (int)((div * FeedConstant * CANAbtrieb) * Decimals);
                    break;
                case 2:
                    div = (int)((div * FeedConstant * CANAbtrieb) * Decimals);
                    break;
            }

            return (uint)div;
        }

        /// <summary>
        /// Splits a decimal scale into a numerator and a denominator whose ratio is
        /// 10^-decimalPlaces. When decimalPlaces is under 3, the pair is scaled so the denominator
        /// is 1000. Example: decimalPlaces 1 gives a numerator of 100 and a denominator of 10 × 100
        /// = 1000; decimalPlaces 3 gives 1/1000; decimalPlaces 4 gives 1/10000.
        /// </summary>
        private static void GetCANFactors(int decimalPlaces, out int numFactor, out int divFactor)
        {
            numFactor = 1;
            divFactor =(int) Math.Pow(10, decimalPlaces);
            int missingDecimals = 3 - decimalPlaces;
            if (missingDecimals > 0)
            {
                numFactor = (int)Math.Pow(10, missingDecimals);
                divFactor = divFactor * numFactor;
            }
        }

        /// <summary>
        /// Converts the Feed Constant which can have decimals to an integer fraction.
        /// </summary>
        /// <param name="FeedConstant">Input</param>
        /// <param name="Num">Output numerator</param>
        /// <param name="Div">Output denominator</param>
        private static void GetNumDivfromFeedConstant(double FeedConstant, ref int Num, ref uint Div)
        {
            int num = 1;
            uint div = 1;
            // Moves the decimal point one place at a time until the value is whole. Example: 2.5
            // becomes 25/10, which Reduce turns into 5/2. The cap of 100000000 stops the loop
            // after eight shifts for values that never become exactly whole in binary floating
            // point; the int cast then truncates what remains.
            while ((int)FeedConstant != FeedConstant && div < 100000000u)
            {
                div = div * 10;
                FeedConstant = FeedConstant * 10;
            }
            num = (int)FeedConstant;
            Reduce(ref num, ref div);
            Num = num;
            Div = div;
        }
        #endregion

        #region Data functions

        /// <summary>
        /// Applies min/max limits from the embedded XML resource to the existing ComObjects.
        /// Entries whose ID is not in ComObjects, or maps to null, are skipped. Any exception while
        /// reading or deserializing is logged with the MIN_MAX bad-format code, and the entries not
        /// yet applied stay unchanged.
        /// </summary>
        private void LoadDefaultMinMaxValue()
        {
            var assembly = GetType().Assembly;
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream("itemControllerCore.DefaultMinMax.xml"))
                {
                    ComObjectMinMax minmaxobjects = ComObjectMinMax.DeserializeFromXML(stream);
                    foreach (ComObjectMinMax.MinMaxInfo item in minmaxobjects.ComObjects)
                    {
                        // skip objects that don't exist
                        if (!ComObjects.ContainsKey(item.ID)) continue;

                        ComObject comObject = ComObjects[item.ID];
                        if (comObject != null)
                            comObject.SetMinMax(item.Min, item.Max);
                    }
                }
            }
            catch (Exception e)
            {
                LogEvent("Loading default Min/Max file failed", (int)LogErrorCodes.MIN_MAX_Read_BadFormat, true, LogType.Error, e);
            }
        }

        /// <summary>
        /// Replaces obraVels with the catalog from the embedded resource. If an exception occurs it
        /// is logged, and obraVels keeps its previous value.
        /// </summary>
        private void ReadDefaultProductDataFile()
        {
            var assembly = GetType().Assembly;
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream("itemControllerCore.obraVelList.xml"))
                {
                    obraVels = obraVelData.DeserializeFromXML(stream);
                }
            }
            catch (Exception e)
            {
                LogEvent("Loading default ProductData file failed", (int)LogErrorCodes.ProductData_Read_BadFormat, true, LogType.Error, e);
            }
        }

        /// <summary>
        /// Loads the catalog from Filename only when none is loaded yet; an already loaded catalog
        /// is kept and the file is not read. It falls back to the embedded default when the result
        /// is null or has no linear units.
        /// </summary>
        private void LoadProductDataFile(string Filename)
        {
            if(obraVels == null)
                obraVels = obraVelData.DeserializeFromXML(Filename);
            if (obraVels == null || obraVels.LinearUnitList.Count == 0)
            {
                ReadDefaultProductDataFile();
            }
        }

        /// <summary>
        /// Appends entries from five fixed custom files to the matching lists of the loaded
        /// catalog. obraVels must already be set, or AddRange is called on null. Calling this twice
        /// adds the entries twice.
        /// </summary>
        private void ReadCustomHardwareFiles()
        {
            obraVelData custom = obraVelData.DeserializeFromXML("CustomLinearUnit.xml");
            obraVels.LinearUnitList.AddRange(custom.LinearUnitList);
            custom = obraVelData.DeserializeFromXML("CustomMotor.xml");
            obraVels.MotorList.AddRange(custom.MotorList);
            custom = obraVelData.DeserializeFromXML("CustomGearbox.xml");
            obraVels.GearboxUnitList.AddRange(custom.GearboxUnitList);
            custom = obraVelData.DeserializeFromXML("CustomTempSensor.xml");
            obraVels.SensorList.AddRange(custom.SensorList);
            custom = obraVelData.DeserializeFromXML("CustomLimitSwitch.xml");
            obraVels.LimitSwitchList.AddRange(custom.LimitSwitchList);
        }

        private void InitializeComObjectsFromControllersProductNumbers()
        {
            // load customer defined name
            ReadILMUIdentification();
            // load serial number
            ReadComObjectFromController_Internal(ComObjectType.SERIALNUMBER);

            // Product numbers are taken from the current local objects; unlike the name and the
            // serial number, they are not read from the device here.
            int prodno_lmu = this.GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            int prodno_motor = this.GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            int prodno_gearbox = this.GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            int prodno_tempsensor = this.GetComObjectValue<int>(ComObjectType.PRODNOTEMPSENSOR);
            int prodno_limitswitch = this.GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);
            InitializeComObjectsFromCurrentProductNumbers(prodno_lmu, prodno_motor, prodno_gearbox, prodno_tempsensor, prodno_limitswitch);

            uint PosDivisor = this.GetComObjectValue<uint>(ComObjectType.POSDIVISOR);
            int PosNumerator = this.GetComObjectValue<int>(ComObjectType.POSNUMERATOR);
            // TotalFeedConstant is PosDivisor / PosNumerator, where a divisor below 1 counts as 1
            // and a numerator of 0 counts as 1. Example: the CheckObjects defaults of 1 and 100
            // give 100. The CAN and Profibus constants below follow the same guarded pattern, but
            // divide numerator by divisor.
            TotalFeedConstant = Math.Max(1d, PosDivisor) / (PosNumerator == 0 ? 1d : PosNumerator);
            uint CanNumerator = this.GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTNUMERATOR);
            uint CanDivisor = this.GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTDIVISOR);
            CANFeedConstant = Math.Max(1d, CanNumerator) / (CanDivisor == 0 ? 1d : CanDivisor);
            int profibusNumerator = this.GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR);
            int profibusDivisor = this.GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR);
            ProfibusFeedConstant = Math.Max(1d, profibusNumerator) / (profibusDivisor == 0 ? 1d : profibusDivisor);
            TorqueConstant = this.GetComObjectValue<double>(ComObjectType.TORQUECONSTANT);
        }

        /// <summary>
        /// The gearbox, then the linear unit, then the motor are applied. Each step recomputes the
        /// speed and current limits from the Current objects set so far, so the final limits
        /// reflect all three. The temperature sensor and the limit switch follow.
        /// </summary>
        private void InitializeComObjectsFromCurrentProductNumbers(int prodno_lmu, int prodno_motor, int prodno_gearbox, int prodno_tempsensor, int prodno_limitswitch)
        {
            LoadGearboxData(prodno_gearbox);
            LoadLinearMotionUnitData(prodno_lmu);
            LoadMotorData(prodno_motor);
            LoadTempSensorData(prodno_tempsensor);
            LoadLimitSwitchData(prodno_limitswitch);
        }
        #endregion

        #region Set Motor/Gearbox/LMU

        /// <summary>
        /// Calculates the Speedlimit
        /// </summary>
        private double CalculateDrehzahlgrenze()
        {
            // The motor limit converts MaximumSpeed through TotalFeedConstant and divides by 60,
            // truncated to an integer: 3000 × 10 / 60 = 500. The result is the smaller of the
            // motor and linear unit limits when both product numbers are nonzero, the one that is
            // set when only one is, and 100 when neither is.
            double MotorGrenze = (int)((CurrentMotor.MaximumSpeed * TotalFeedConstant) / 60f);
            double LMUGrenze = CurrentILMU.MaximumSpeed;
            double value = 100;
            if (CurrentMotor.ProductNumber != 0 && CurrentILMU.ProductNumber != 0)
            {
                value = Math.Min(MotorGrenze, LMUGrenze);
            }
            else if (CurrentILMU.ProductNumber != 0)
            {
                value = LMUGrenze;
            }
            else if (CurrentMotor.ProductNumber != 0)
            {
                value = MotorGrenze;
            }
            return value;
        }

        /// <summary>
        /// Calculates the maximal Current necessairy for safe movement
        /// </summary>
        private double CalculateMotorMaxCurrent()
        {
            // gearboxMaxCurrent holds the linear unit's maximum torque divided by the gear
            // reduction. The motor current is lowered only when that value is positive and the
            // motor's torque at full current, current × TorqueConstant, exceeds it. Example:
            // torque 20 and reduction 4 give 5; 3 A × torque constant 2 = 6 > 5, so the current
            // becomes 5 / 2 = 2.5 A.
            double gearboxMaxCurrent = CurrentILMU.MaximumTorque / CurrentGearbox.GearReduction;
            double motorMaxCurrent = CurrentMotor.MaximumCurrent_A;

            if (gearboxMaxCurrent > 0 && (motorMaxCurrent * CurrentMotor.TorqueConstant) > gearboxMaxCurrent)
                motorMaxCurrent = gearboxMaxCurrent / CurrentMotor.TorqueConstant;
            return motorMaxCurrent;
        }

        /// <summary>
        /// Sets and updates the maximum Speed in ComObjetcs
        /// </summary>
        /// <param name="CanGoUp">Speed can go UP some exceptions apply when calculation Speed based on a new Agregate</param>
        private void SetDrehzahlGrenze(bool CanGoUp = true)
        {
            // With CanGoUp false, the positive limit is replaced only when the one stored in
            // CurrentMotor is above the new value, and the negative limit only when it is below
            // -value, so the limits can tighten but not widen. DURCHDREHSCHUTZ is always set to
            // 1.1 × value, so a limit of 500 gives 550. Events are raised for all three objects
            // regardless.
            double value = CalculateDrehzahlgrenze();
            if (CanGoUp || CurrentMotor.DrehzahlgrenzePositiv > value) Set(ComObjectType.DREHZAHLGRENZEPOSITIV, value);
            if (CanGoUp || CurrentMotor.DrehzahlgrenzeNegativ < -value) Set(ComObjectType.DREHZAHLGRENZENEGATIV, -value);
            Set(ComObjectType.DURCHDREHSCHUTZ, value * 1.1);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZEPOSITIV);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZENEGATIV);
            RaiseComObjectChangedEvent(ComObjectType.DURCHDREHSCHUTZ);
        }

        /// <summary>
        /// sets and updates the maximum Current Value in ComObjects
        /// </summary>
        private void SetMotorMaxCurrent()
        {
            // Keeps the nominal current at least 0.1 below the maximum. Example: with a maximum of
            // 2.5 and a nominal of 2.45, the nominal becomes 2.4; a nominal of 2.0 is left alone.
            double value = CalculateMotorMaxCurrent();
            Set(ComObjectType.MOTORMAXCURRENT, value);
            if (Get(ComObjectType.MOTORNOMINALCURRENT).GetValue<double>(-1) > (value - 0.1))
            {
                Set(ComObjectType.MOTORNOMINALCURRENT, value - 0.1);
            }
            RaiseComObjectChangedEvent(ComObjectType.MOTORMAXCURRENT);
            RaiseComObjectChangedEvent(ComObjectType.MOTORNOMINALCURRENT);
        }

        /// <summary>
        /// Calculates and Writes the maximum Speed in Controller
        /// </summary>
        /// <param name="CanGoUp">see SetDrehzahlGrenze</param>
        private void WriteDrehzahlGrenze(bool CanGoUp = true)
        {
            // Follows the same rules as SetDrehzahlGrenze, but the values go to the device through
            // WriteComObject instead of to the local objects.
            double value = CalculateDrehzahlgrenze();
            if (CanGoUp || CurrentMotor.DrehzahlgrenzePositiv > value) WriteComObject(ComObjectType.DREHZAHLGRENZEPOSITIV, value);
            if (CanGoUp || CurrentMotor.DrehzahlgrenzeNegativ < -value) WriteComObject(ComObjectType.DREHZAHLGRENZENEGATIV, -value);
            WriteComObject(ComObjectType.DURCHDREHSCHUTZ, value * 1.1);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZEPOSITIV);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZENEGATIV);
            RaiseComObjectChangedEvent(ComObjectType.DURCHDREHSCHUTZ);
        }

        /// <summary>
        /// Calculates and Writes the maximum Current in Controller
        /// </summary>
        private void WriteMotorMaxCurrent()
        {
            // Uses the same 0.1 margin as SetMotorMaxCurrent, checked against the value from
            // GetComObjectValue and written to the device.
            double value = CalculateMotorMaxCurrent();
            WriteComObject(ComObjectType.MOTORMAXCURRENT, value);
            if (this.GetComObjectValue<double>(ComObjectType.MOTORNOMINALCURRENT) > (value - 0.1))
            {
                WriteComObject(ComObjectType.MOTORNOMINALCURRENT, value - 0.1);
            }
            RaiseComObjectChangedEvent(ComObjectType.MOTORMAXCURRENT);
            RaiseComObjectChangedEvent(ComObjectType.MOTORNOMINALCURRENT);
        }

        #region Read from Controller and Set accordingly

        /// <summary>
        /// Looks up the catalog data for the product number. When found, it applies the data
        /// locally, recomputes the speed and current limits, and copies the results back into
        /// CurrentMotor. When not found, MotorChanged is raised with null, and CurrentMotor and the
        /// objects are left unchanged.
        /// </summary>
        private void LoadMotorData(int MotorProductNumber)
        {
            MotorData data = GetMotorData(MotorProductNumber);
            if (data != null)
            {
                CalculateMotorData(data);
                SetDrehzahlGrenze();
                SetMotorMaxCurrent();
                UpdateCurrentMotorObject();
            }
            else MotorChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Copies the computed limit and current objects into CurrentMotor, so SetDrehzahlGrenze
        /// with CanGoUp false compares against the latest stored limits.
        /// </summary>
        private void UpdateCurrentMotorObject()
        {
            CurrentMotor.DrehzahlgrenzePositiv = Get(ComObjectType.DREHZAHLGRENZEPOSITIV).GetValue<double>(-1);
            CurrentMotor.DrehzahlgrenzeNegativ = Get(ComObjectType.DREHZAHLGRENZENEGATIV).GetValue<double>(-1);
            CurrentMotor.Durchdrehschutz = Get(ComObjectType.DURCHDREHSCHUTZ).GetValue<double>(-1);
            CurrentMotor.CalculatedMaximumCurrent_A = Get(ComObjectType.MOTORMAXCURRENT).GetValue<double>(-1);
            CurrentMotor.CalculatedNominalCurrent_A = Get(ComObjectType.MOTORNOMINALCURRENT).GetValue<double>(-1);
        }

        #endregion

        #region Write to Controller

        /// <summary>
        /// Writes values of data to the controller.
        /// </summary>
        /// <param name="data">MotorData to write.</param>
        /// <returns> Indicating if the controller restart is needed. </returns>
        private bool WriteMotorData(MotorData data)
        {
            // CurrentMotor is replaced before anything is written. PRODNOMOTOR and the electrical
            // parameters go first, then the phase order, the encoder setup and the temperature
            // bits. A restart is reported when the actual-position source changes, e.g. from 1 to
            // 3 when switching to an "X10" encoder.
            CurrentMotor = data.Clone();
            WriteComObject(ComObjectType.PRODNOMOTOR, data.ProductNumber);

            WriteComObject(ComObjectType.POLEPAIRS, data.PolePairs);
            WriteComObject(ComObjectType.MOTORMAXCURRENT, data.MaximumCurrent_A);
            WriteComObject(ComObjectType.MOTORNOMINALCURRENT, data.NominalCurrent_A);
            WriteComObject(ComObjectType.TORQUECONSTANT, data.TorqueConstant);
            WriteComObject(ComObjectType.RESOLVEROFFSET, data.AngleEncoderOffset);
            WriteComObject(ComObjectType.TEMPSCHWELLE, data.AnalogTemperatureLimit);
            WriteComObject(ComObjectType.TEMPWARNSCHWELLE, data.MotorTemperatureWarning);
            WriteComObject(ComObjectType.CURRENTGAIN, data.CurrentGain);
            WriteComObject(ComObjectType.CURRENTTIME, data.CurrentTime);
            WriteComObject(ComObjectType.SPEEDACTUALFILTER, data.SpeedFilter);

            // The phase order mapping is inverted for series "BL": there, Direction true writes 0,
            // while other series write 1 for Direction true.
            if (CurrentController.Series == "BL")
                WriteComObject(ComObjectType.MOTOR_PHASEORDER, data.Direction ? 0 : 1);
            else
                WriteComObject(ComObjectType.MOTOR_PHASEORDER, !data.Direction ? 0 : 1);

            // This value is read before any encoder write, so it holds the previous selection for
            // the restart check at the end.
            var oldPositionActual = this.GetComObjectValue<uint>(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION);
            uint newPositionActual;

            // X2A
            if (data.AngleEncoder == "X2A")
            {
                // In each branch, newPositionActual matches the value written to
                // RESOLVER_SELECTION_ACTUALPOSITION.
                newPositionActual = 1;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 5);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 1);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 1);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2A, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2A, 1);
            }
            // X2B
            else if(data.AngleEncoder == "X2B")
            {
                newPositionActual = 2;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 6);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 2);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 2);
                WriteComObject(ComObjectType.RESOLVER_RESOLUTION, 16);
                WriteComObject(ComObjectType.HALL_OFFSET, 0.0d);
                WriteComObject(ComObjectType.HALL_PHASEORDER, !data.Direction ? 0 : 1);
                WriteComObject(ComObjectType.RESOLVER_SETUP, 16777361);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2B, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2B, 1);

                var config225 = this.GetComObjectValue<uint>(ComObjectType.CONFIGWORD225);
                // Clears only bit 0x100 of CONFIGWORD225 and keeps all other bits.
                config225 = config225 & 0xFFFFFEFFu;
                WriteComObject(ComObjectType.CONFIGWORD225, config225);
            }
            // X10
            else if (data.AngleEncoder == "X10")
            {
                newPositionActual = 3;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 6);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 3);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 4);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X10, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X10, 1);
            }
            else
            {
                // Any other encoder name falls back to the same selections as "X2A", without
                // writing a numerator or denominator.
                newPositionActual = 1;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 5);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 1);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 1);
            }

            TorqueConstant = data.TorqueConstant;

            // The mask 0xFFFFFF2F clears bits 0x10, 0x40 and 0x80 together. Each is then set from
            // one flag: 0x10 when DigitalTemperatureType is false, 0x40 for AnalogTemperature and
            // 0x80 for DigitalTemperature. All other bits keep their device value.
            uint IOHControlBits = this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            IOHControlBits = IOHControlBits & 0xFFFFFF2Fu;
            if (!data.DigitalTemperatureType)
                IOHControlBits |= 0x10u;
            if (data.AnalogTemperature)
                IOHControlBits |= 0x40u;
            if (data.DigitalTemperature)
                IOHControlBits |= 0x80u;
            WriteComObject(ComObjectType.IOHCONTROLBITS, IOHControlBits);

            // The limits in CurrentMotor are refreshed from the local objects before listeners
            // receive a clone.
            UpdateCurrentMotorObject();
            MotorChanged?.Invoke(this, CurrentMotor.Clone());

            // return if restart is needed
            if (newPositionActual != oldPositionActual)
                return true;

            return false;
        }

        #endregion

        #region Calculate ComObjects

        /// <summary>
        /// Local counterpart of WriteMotorData. It sets the same core values with Set, but does not
        /// touch the encoder setup, the currents or the control gains, and has no restart check.
        /// The phase order and temperature bit rules are the same.
        /// </summary>
        private void CalculateMotorData(MotorData data)
        {
            CurrentMotor = data.Clone();
            Set(ComObjectType.POLEPAIRS, data.PolePairs);
            Set(ComObjectType.TORQUECONSTANT, data.TorqueConstant);
            Set(ComObjectType.RESOLVEROFFSET, data.AngleEncoderOffset);
            Set(ComObjectType.TEMPSCHWELLE, data.AnalogTemperatureLimit);
            Set(ComObjectType.TEMPWARNSCHWELLE, data.MotorTemperatureWarning);
            if (CurrentController.Series == "BL")
                Set(ComObjectType.MOTOR_PHASEORDER, data.Direction ? 0 : 1);
            else
                Set(ComObjectType.MOTOR_PHASEORDER, !data.Direction ? 0 : 1);
            TorqueConstant = data.TorqueConstant;

            uint IOHControlBits = this.GetComObjectValue<uint>(ComObjectType.IOHCONTROLBITS);
            IOHControlBits = IOHControlBits & 0xFFFFFF2Fu;
            if (!data.DigitalTemperatureType)
                IOHControlBits |= 0x10u;
            if (data.AnalogTemperature)
                IOHControlBits |= 0x40u;
            if (data.DigitalTemperature)
                IOHControlBits |= 0x80u;
            Set(ComObjectType.IOHCONTROLBITS, IOHControlBits);
            MotorChanged?.Invoke(this, CurrentMotor.Clone());
        }

        #endregion

        #endregion

        #region Gearbox Unit
        /// <summary>
        /// Gearbox counterpart of LoadMotorData. When found, the gearbox is applied locally and the
        /// limits are recomputed and copied into CurrentMotor; otherwise GearboxChanged is raised
        /// with null.
        /// </summary>
        private void LoadGearboxData(int GearboxProductNumber)
        {
            GearboxUnitData data = GetGearboxUnitData(GearboxProductNumber);
            if (data != null)
            {
                CalculateGearboxUnitData(data);
                SetDrehzahlGrenze();
                SetMotorMaxCurrent();
                UpdateCurrentMotorObject();
            }
            else GearboxChanged?.Invoke(this, null);
        }

        private void UpdateCurrentGearboxObject()
        {
        }
        // write values from the data object onto the controller
        private void WriteGearboxUnit(GearboxUnitData data)
        {
            // CurrentGearbox is replaced before CalculateTotalFeedConstant and UpdateMotionObjects
            // run. PRODNOGEARBOX is written first, then the feed constant is written.
            CurrentGearbox = data.Clone();

            WriteComObject(ComObjectType.PRODNOGEARBOX, data.ProductNumber);
            CalculateTotalFeedConstant();
            WriteTotalFeedConstant();
            UpdateMotionObjects();

            GearboxChanged?.Invoke(this, CurrentGearbox.Clone());
        }

        // only calculate the new values from the data object, without writing into the controller
        private void CalculateGearboxUnitData(GearboxUnitData data)
        {
            // Follows the same order as WriteGearboxUnit but without any device writes. Limits are
            // recomputed by LoadGearboxData, not here.
            CurrentGearbox = data.Clone();
            CalculateTotalFeedConstant();
            UpdateMotionObjects();
            GearboxChanged?.Invoke(this, CurrentGearbox.Clone());
        }
        #endregion

        #region LMU
        /// <summary>
        /// Same pattern as LoadGearboxData for the linear unit. CurrentMotor is refreshed as well,
        /// because the speed and current limits depend on the linear unit.
        /// </summary>
        private void LoadLinearMotionUnitData(int LinearUnitProductNumber)
        {
            LinearUnitData data = GetLinearUnitData(LinearUnitProductNumber);
            if (data != null)
            {
                CalculateLinearMotionUnitData(data);
                SetDrehzahlGrenze();
                SetMotorMaxCurrent();
                UpdateCurrentLMUObject();
                UpdateCurrentMotorObject();
            }
            else LMUChanged?.Invoke(this, null);
        }
        private void UpdateCurrentLMUObject()
        {
        }

        private void WriteLinearMotionUnit(LinearUnitData data)
        {
            // The dead range is written as a symmetric pair of ±PositionControlDeadRange, and the
            // position control speeds as a fixed ±10. MaximumAcceleration goes to all four
            // acceleration and deceleration objects. CurrentILMU is set first, so the feed
            // constant and the later calculations use the new unit.
            CurrentILMU = data.Clone();

            WriteComObject(ComObjectType.PRODNOLINEARUNIT, data.ProductNumber);
            CalculateTotalFeedConstant();
            WriteTotalFeedConstant();
            WriteComObject(ComObjectType.REFSPEED, data.LinearIdentSpeed);
            WriteComObject(ComObjectType.SPEEDCONTROLGAIN, data.SpeedControlGain);
            WriteComObject(ComObjectType.SPEEDCONTROLTIME, data.SpeedControlTime);
            WriteComObject(ComObjectType.POSCONTROLGAIN, data.PositionControlGain);
            WriteComObject(ComObjectType.POSCONTROLDEADRANGEPOSH, data.PositionControlDeadRange);
            WriteComObject(ComObjectType.POSCONTROLDEADRANGENEGH, -data.PositionControlDeadRange);
            WriteComObject(ComObjectType.POSCONTROLPOSSPEED, 10.0d);
            WriteComObject(ComObjectType.POSCONTROLNEGSPEED, -10.0d);
            WriteComObject(ComObjectType.SCHLEPPFEHLERGRENZEH, data.MaximumFollowingError);
            WriteComObject(ComObjectType.SWENDSWITCHMINIMUMH, data.MinimumPosition);
            WriteComObject(ComObjectType.SWENDSWITCHMAXIMUMH, data.MaximumPosition);
            WriteComObject(ComObjectType.DREHZAHLACCELPOS, data.MaximumAcceleration);
            WriteComObject(ComObjectType.DREHZAHLDECELPOS, data.MaximumAcceleration);
            WriteComObject(ComObjectType.DREHZAHLACCELNEG, data.MaximumAcceleration);
            WriteComObject(ComObjectType.DREHZAHLDECELNEG, data.MaximumAcceleration);
            UpdateCurrentLMUObject();
            CalculateAndSetSecurityDistance();
            UpdateMotionObjects();
            LMUChanged?.Invoke(this, CurrentILMU.Clone());
        }
        #endregion
    }
}
