/*
 * Defines the catalog entries for motors, temperature sensors, linear units, gearboxes, limit
 * switches, modules and controllers, and the obraVelData container that stores them as lists and
 * reads or writes them as XML. Each entry type derives from obraVel, which supplies product
 * number, name and translations. Each type's Clone first calls the generic obraVel.Clone<T> for
 * those shared fields and then copies its own properties. Reading never throws: a missing or
 * unreadable file gives an empty catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace item.ControllerCore {
  /// <summary>
  /// Shared base for all catalog entries; ProductNumber and Name identify an entry, and
  /// Translations holds its localized names.
  /// </summary>
  public class obraVel {
        public int ProductNumber { get; set; }
        public string Name { get; set; }
        public TranslationTable Translations { get; set; } = new TranslationTable();

        /// <summary>
        /// Creates a new T, whose initializer gives it its own TranslationTable, and then copies
        /// each translation pair into it. The clone and the original therefore never share one
        /// table.
        /// </summary>
        public T Clone<T>() where T : obraVel, new() {
            T clone = new T() { ProductNumber = this.ProductNumber, Name = this.Name };
            foreach (var translation in this.Translations) clone.Translations.Add(translation.Key, translation.Value);
            return clone;
        }
    }

    /// <summary>
    /// Motor parameters; properties without XmlIgnore are stored in the XML catalog.
    /// </summary>
    public class MotorData : obraVel {
        public Int32 PolePairs { get; set; }
        public double NominalCurrent_A { get; set; } // IN_N
        public double MaximumCurrent_A { get; set; } // IN_max
        public string AngleEncoder { get; set; }
        public double AngleEncoderOffset { get; set; }
        public double TorqueConstant { get; set; }
        public double MaximumSpeed { get; set; }
        public Boolean Direction { get; set; }
        public Boolean DigitalTemperature { get; set; }
        public Boolean AnalogTemperature { get; set; }
        public Boolean DigitalTemperatureType { get; set; }
        public double AnalogTemperatureLimit { get; set; }
        public double MotorTemperatureWarning { get; set; }
        public string SensorName { get; set; }
        public double CurrentGain { get; set; }
        public double CurrentTime { get; set; }//Das ist die Stromregler-Zeitkonstante
        public double SpeedFilter { get; set; }
        public Boolean HasAbsoluteEncoder { get; set; }
        public Boolean HasMotorBrake { get; set; }
        /// <summary>
        /// The XmlIgnore properties are not written, so after loading they are 0 until set again;
        /// Clone still copies them.
        /// </summary>
        [XmlIgnore]
        public double DrehzahlgrenzePositiv { get; set; }
        [XmlIgnore]
        public double DrehzahlgrenzeNegativ { get; set; }
        [XmlIgnore]
        public double Durchdrehschutz { get; set; }
        [XmlIgnore]
        public double CalculatedMaximumCurrent_A { get; set; } // IN_max
        [XmlIgnore]
        public double CalculatedNominalCurrent_A { get; set; } // IN_N

        /// <summary>
        /// Copies every motor property, including the XmlIgnore ones, on top of the shared fields
        /// from Clone&lt;MotorData&gt;.
        /// </summary>
        public MotorData Clone() {
            MotorData clone = this.Clone<MotorData>();
            clone.PolePairs = this.PolePairs;
            clone.NominalCurrent_A = this.NominalCurrent_A;
            clone.MaximumCurrent_A = this.MaximumCurrent_A;
            clone.AngleEncoder = this.AngleEncoder;
            clone.AngleEncoderOffset = this.AngleEncoderOffset;
            clone.TorqueConstant = this.TorqueConstant;
            clone.MaximumSpeed = this.MaximumSpeed;
            clone.Direction = this.Direction;
            clone.DigitalTemperature = this.DigitalTemperature;
            clone.AnalogTemperature = this.AnalogTemperature;
            clone.DigitalTemperatureType = this.DigitalTemperatureType;
            clone.AnalogTemperatureLimit = this.AnalogTemperatureLimit;
            clone.MotorTemperatureWarning = this.MotorTemperatureWarning;
            clone.SensorName = this.SensorName;
            clone.CurrentGain = this.CurrentGain;
            clone.CurrentTime = this.CurrentTime;
            clone.SpeedFilter = this.SpeedFilter;
            clone.HasAbsoluteEncoder = this.HasAbsoluteEncoder;
            clone.HasMotorBrake = this.HasMotorBrake;
            clone.DrehzahlgrenzePositiv = this.DrehzahlgrenzePositiv;
            clone.DrehzahlgrenzeNegativ = this.DrehzahlgrenzeNegativ;
            clone.Durchdrehschutz = this.Durchdrehschutz;
            clone.CalculatedMaximumCurrent_A = this.CalculatedMaximumCurrent_A;
            clone.CalculatedNominalCurrent_A = this.CalculatedNominalCurrent_A;
            return clone;
        }
    }

    public class ModuleData : obraVel {
        public ModuleSlot Slot { get; set; }

        /// <summary>
        /// Slot is assigned as it stands after the shared fields are copied.
        /// </summary>
        public ModuleData Clone() {
            ModuleData clone = this.Clone<ModuleData>();
            clone.Slot = this.Slot;
            return clone;
        }
    }

    public class ControllerData : obraVel {
        public string Series { get; set; }
        public string ArsType { get; set; }
        public string HWConfig { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// Kept out of the XML file but copied by Clone.
        /// </summary>
        [XmlIgnore]
        public string SoftwareVersion { get; set; }
        public bool RequiresDin4 { get; set; }
        public bool RequiresDin5 { get; set; }
        public int NumberOfDIN { get; set; }
        public int NumberOfDOUT { get; set; }
        public bool HasBluetooth { get; set; }
        public double MaxNominalCurrent { get; set; }// IN_NSTE

        /// <summary>
        /// Copies the controller properties after the shared fields, with HWConfig assigned last.
        /// </summary>
        public ControllerData Clone() {
            ControllerData clone = this.Clone<ControllerData>();
            clone.Series = this.Series;
            clone.ArsType = this.ArsType;
            clone.ShortName = this.ShortName;
            clone.SoftwareVersion = this.SoftwareVersion;
            clone.RequiresDin4 = this.RequiresDin4;
            clone.RequiresDin5 = this.RequiresDin5;
            clone.NumberOfDIN = this.NumberOfDIN;
            clone.NumberOfDOUT = this.NumberOfDOUT;
            clone.HasBluetooth = this.HasBluetooth;
            clone.MaxNominalCurrent = this.MaxNominalCurrent;
            clone.HWConfig = this.HWConfig;
            return clone;
        }
    }

    /// <summary>
    /// Sensor entry; when not linear, TempCurve holds the resistance/temperature points.
    /// </summary>
    public class TempSensorData : obraVel {
        public static int MAXTEMPPOINTS = 10;

        public bool IsLinear { get; set; }
        public TempCurveTable TempCurve { get; set; } = new TempCurveTable();
        public double ShortCircuit { get; set; }
        public double WireBreak { get; set; }
        public double Resistance25 { get; set; }
        public double Resistance100 { get; set; }

        public class TempCurvePoint {
            public double CurveResistance { get; set; }
            public double CurveTemperature { get; set; }

            /// <summary>
            /// Point values are plain doubles, so copying them gives an independent point.
            /// </summary>
            public TempCurvePoint Clone() {
                TempCurvePoint clone = new TempCurvePoint() { CurveResistance = this.CurveResistance, CurveTemperature = this.CurveTemperature };
                return clone;
            }
        }
        /// <summary>
        /// Every curve point is cloned into the clone's own table, so editing the copy's curve
        /// leaves the original's unchanged.
        /// </summary>
        public TempSensorData Clone() {
            TempSensorData clone = this.Clone<TempSensorData>();
            clone.IsLinear = this.IsLinear;
            clone.ShortCircuit = this.ShortCircuit;
            clone.WireBreak = this.WireBreak;
            clone.Resistance25 = this.Resistance25;
            clone.Resistance100 = this.Resistance100;
            foreach (KeyValuePair<int, TempCurvePoint> pair in this.TempCurve) {
                clone.TempCurve.Add(pair.Key, pair.Value.Clone());
            }
            return clone;
        }
    }

    public class LinearUnitData : obraVel {
        /// <summary>
        /// New instances start at 100, and loading a file without this element keeps that value.
        /// </summary>
        public double FeedConstant { get; set; } = 100;
        public double MaximumTorque { get; set; }
        public double MaximumSpeed { get; set; }
        public double MaximumAcceleration { get; set; }
        public double MinimumPosition { get; set; }
        public double MaximumPosition { get; set; }
        public double SpeedControlGain { get; set; }
        public double SpeedControlTime { get; set; }
        public double PositionControlGain { get; set; }
        public double PositionControlDeadRange { get; set; }
        public double MaximumFollowingError { get; set; }
        public double SecurityDistance { get; set; }
        public double LinearIdentSpeed { get; set; }
        /// <summary>
        /// Read and cloned like the other values.
        /// </summary>
        public int TransmissionPositions { get; set; } // #3568 Maximum Positions

        public LinearUnitData Clone() {
            LinearUnitData clone = this.Clone<LinearUnitData>();
            clone.FeedConstant = this.FeedConstant;
            clone.MaximumTorque = this.MaximumTorque;
            clone.MaximumSpeed = this.MaximumSpeed;
            clone.MaximumAcceleration = this.MaximumAcceleration;
            clone.MinimumPosition = this.MinimumPosition;
            clone.MaximumPosition = this.MaximumPosition;
            clone.SpeedControlGain = this.SpeedControlGain;
            clone.SpeedControlTime = this.SpeedControlTime;
            clone.PositionControlGain = this.PositionControlGain;
            clone.PositionControlDeadRange = this.PositionControlDeadRange;
            clone.MaximumFollowingError = this.MaximumFollowingError;
            clone.SecurityDistance = this.SecurityDistance;
            clone.LinearIdentSpeed = this.LinearIdentSpeed;
            clone.TransmissionPositions = this.TransmissionPositions;
            return clone;
        }
    }

    public class GearboxUnitData : obraVel {
        /// <summary>
        /// Defaults to 1.0 when not set or not present in the file.
        /// </summary>
        public double GearReduction { get; set; } = 1.0;

        public GearboxUnitData Clone() {
            GearboxUnitData clone = this.Clone<GearboxUnitData>();
            clone.GearReduction = this.GearReduction;
            return clone;
        }
    }

    public class LimitSwitchData : obraVel {
        public bool IsOpener { get; set; }

        public LimitSwitchData Clone() {
            LimitSwitchData clone = this.Clone<LimitSwitchData>();
            clone.IsOpener = this.IsOpener;
            return clone;
        }
    }

    /// <summary>
    /// Root of the catalog file. With no XmlRoot, the root element is named obraVelData, and each
    /// list is written as a wrapper element holding one element per entry named after its type.
    /// </summary>
    public class obraVelData {

        /// <summary>
        /// These attributes are neither set nor checked here; they carry whatever was loaded or
        /// assigned.
        /// </summary>
        [XmlAttribute]
        public Int32 FileVersion { get; set; }

        [XmlAttribute]
        public String FileWriter { get; set; } = "";

        [XmlAttribute]
        public String FileDate { get; set; } = "";

        public List<MotorData> MotorList { get; set; } = new List<MotorData>();

        public List<TempSensorData> SensorList { get; set; } = new List<TempSensorData>();

        public List<LinearUnitData> LinearUnitList { get; set; } = new List<LinearUnitData>();

        public List<GearboxUnitData> GearboxUnitList { get; set; } = new List<GearboxUnitData>();

        public List<LimitSwitchData> LimitSwitchList { get; set; } = new List<LimitSwitchData>();

        public List<ModuleData> ModuleList { get; set; } = new List<ModuleData>();

        public List<ControllerData> ControllerList { get; set; } = new List<ControllerData>();

        /// <summary>
        /// Writes the whole catalog to filename, creating or overwriting it; exceptions reach the
        /// caller.
        /// </summary>
        public string SerializeToXML(string filename) {
            XmlSerializer serializer = new XmlSerializer(typeof(obraVelData));

            using (StreamWriter textWriter = new StreamWriter(filename)) {
                serializer.Serialize(textWriter, this);
                return textWriter.ToString();
            }
        }

        public static obraVelData DeserializeFromXML(string filename) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(obraVelData));
                // A missing file returns an empty catalog without trying to open it.
                if(!File.Exists(filename)) return new obraVelData();
                using (StreamReader reader = new StreamReader(filename)) {
                    return (obraVelData)serializer.Deserialize(reader);
                }
            } catch (Exception) {
                return new obraVelData();
            }
        }

        public static obraVelData DeserializeFromXML(Stream StreamData) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(obraVelData));
                // Disposing the StreamReader also closes the caller's stream, so StreamData cannot
                // be used after this call.
                using (StreamReader reader = new StreamReader(StreamData)) {
                    return (obraVelData)serializer.Deserialize(reader);
                }
            } catch (Exception) {
                return new obraVelData();
            }
        }
    }
}
