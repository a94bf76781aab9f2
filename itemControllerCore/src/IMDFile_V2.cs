/*
 * Builds an XML snapshot of a controller's project data and settings, and reads such snapshots
 * back. The constructor that takes a ControllerCore pulls several things into the nested section
 * objects: the project name and comment, the savable ComObjects, selected indexed error-action and
 * trigger values, product numbers and the stored positions. SerializeCurrentStateToXML builds that
 * snapshot and writes it through SerializeToXML, which fills in a default name and comment first.
 * DeserializeFromXML strips empty elements from the file text before XmlSerializer parses it. Both
 * static entry points log failures through the service and return a LogErrorCodes value instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using item.Logger;

namespace item.ControllerCore
{
    /// <summary>
    /// The public fields below become the root's attributes and child elements under their own
    /// names, so renaming a field changes the file format and stops existing files from mapping
    /// onto it.
    /// </summary>
    [XmlRoot("iMDFile")]
    public class IMDFile_V2
    {
        /// <summary>
        /// Both constructors write "2"; on deserialization the file's attribute, when present,
        /// replaces it.
        /// </summary>
        [XmlAttribute]
        public string FileVersion;
        /// <summary>
        /// Writer and date are set by the constructors; a deserialized object carries the values
        /// from the file instead.
        /// </summary>
        [XmlAttribute]
        public string FileWriter = "";
        [XmlAttribute]
        public string FileDate = "";

        /// <summary>
        /// Blank name or comment here is replaced with a default by SerializeToXML just before
        /// writing.
        /// </summary>
        public ItemIMDProjectSection Project = new ItemIMDProjectSection();
        public ItemSharedFileSection Shared = new ItemSharedFileSection();
        /// <summary>
        /// The ControllerCore constructor never touches this section, so a fresh snapshot writes it
        /// with its field defaults.
        /// </summary>
        public ItemIMDFileSection iMD = new ItemIMDFileSection();
        public ItemIMSFileSection iMS = new ItemIMSFileSection();

        /// <summary>
        /// Needed by XmlSerializer, which creates the object through this constructor and then
        /// overwrites fields from the file.
        /// </summary>
        public IMDFile_V2() {
            FileVersion = "2";
            FileWriter = "MotionSoft " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Timestamp is taken in UTC with the day first.
            FileDate = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss");
        }
        /// <summary>
        /// Reads everything from Service in one pass; an exception from any read propagates out,
        /// and SerializeCurrentStateToXML turns it into a logged write error.
        /// </summary>
        public IMDFile_V2(ControllerCore Service) {
            FileVersion = "2";
            FileWriter = "MotionSoft " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            FileDate = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss");

            // .iMD-Datei => Project 
            if (!string.IsNullOrWhiteSpace(Service.ProjectName))
                Project.name = Service.ProjectName;
            // Blank service values leave the "" defaults, which SerializeToXML later replaces.
            if (!string.IsNullOrWhiteSpace(Service.ProjectComment))
                Project.comment = Service.ProjectComment;

            //.iMS-Datei => iMS 
            foreach (ComObject stComObject in Service.GetComObjectListInternal()) {
                // ComObjects that are arrays, flagged NOTSAVEDTOIMS or without a register type are
                // not stored; array contents are saved separately below.
                if (stComObject.HasFlag(ComStatusFlags.ISARRAY) || (stComObject.HasFlag(ComStatusFlags.NOTSAVEDTOIMS)) ||
                    stComObject.RegisterType == RegisterType.None)
                    continue;

                // Remaining objects are added in the order the service lists them.
                iMS.ComObjects.Add(ComObjectInfo.CreateFromComObject(stComObject));
            }

            // Only these 12 slots of the 96 visited are saved: i = 2 adds an entry, i = 5 adds
            // none.
            List<int> errorIndex = new List<int>() { 2, 3, 4, 8, 10, 11, 12, 17, 18, 31, 40, 43 };
            for (int i = 0; i < 96; i++) {
                if (errorIndex.Contains(i)) {
                    // Each entry records both the index object with its slot and the value object,
                    // so the value can be tied back to that slot.
                    string value = Service.GetComObjectValue<string>(ComObjectType.ERRORACTIONINDEX, i, ComObjectType.ERRORACTION);
                    iMS.ComObjectArrays.Add(new ComObjectArrayInfo() { IndexID = (int)ComObjectType.ERRORACTIONINDEX, Index = i, ID = (int)ComObjectType.ERRORACTION, Value = value.ToString(), Name = ComObjectType.ERRORACTION.ToString() });
                }
            }

            // Four position-trigger slots each produce a left and a right entry, 8 in all;
            // together with 12 error actions and 8 rotor entries ComObjectArrays ends with 28
            // items.
            for (int index = 0; index < 4; index++) {
                string left = Service.GetComObjectValue<string>(ComObjectType.POSTRIGGERINDEX, index, ComObjectType.POSTRIGGERLEFT);
                string right = Service.GetComObjectValue<string>(ComObjectType.POSTRIGGERINDEX, index, ComObjectType.POSTRIGGERRIGHT);
                iMS.ComObjectArrays.Add(new ComObjectArrayInfo() { IndexID = (int)ComObjectType.POSTRIGGERINDEX, Index = index, ID = (int)ComObjectType.POSTRIGGERLEFT, Value = left.ToString(), Name = ComObjectType.POSTRIGGERLEFT.ToString() });
                iMS.ComObjectArrays.Add(new ComObjectArrayInfo() { IndexID = (int)ComObjectType.POSTRIGGERINDEX, Index = index, ID = (int)ComObjectType.POSTRIGGERRIGHT, Value = right.ToString(), Name = ComObjectType.POSTRIGGERRIGHT.ToString() });
            }
            // Same layout for the rotor triggers: 4 slots, left and right each.
            for (int index = 0; index < 4; index++) {
                string left = Service.GetComObjectValue<string>(ComObjectType.ROTORTRIGGERINDEX, index, ComObjectType.ROTORTRIGGERLEFT);
                string right = Service.GetComObjectValue<string>(ComObjectType.ROTORTRIGGERINDEX, index, ComObjectType.ROTORTRIGGERRIGHT);
                iMS.ComObjectArrays.Add(new ComObjectArrayInfo() { IndexID = (int)ComObjectType.ROTORTRIGGERINDEX, Index = index, ID = (int)ComObjectType.ROTORTRIGGERLEFT, Value = left.ToString(), Name = ComObjectType.ROTORTRIGGERLEFT.ToString() });
                iMS.ComObjectArrays.Add(new ComObjectArrayInfo() { IndexID = (int)ComObjectType.ROTORTRIGGERINDEX, Index = index, ID = (int)ComObjectType.ROTORTRIGGERRIGHT, Value = right.ToString(), Name = ComObjectType.ROTORTRIGGERRIGHT.ToString() });
            }

            //Register
            iMS.RegisterWriter.Add(new ComObjectGeneric() { Name = "SomeRegister", RegisterType = (int)RegisterType.Walk32AHB, Index = 15, SubIndex = 1, DataSize = 32, Value = 123456789 });
            // Two RegisterWriter entries with fixed contents, both for register index 15, subindex
            // 1, 32-bit data and value 123456789.
            iMS.RegisterWriter.Add(new ComObjectGeneric() { Name = "AnotherRegister", RegisterType = (int)RegisterType.Walk32AHB, Index = 15, SubIndex = 1, DataSize = 32, Value = 123456789 });

            // .iMD-Datei => iMD
            Shared.ApplicationParameters.ProductNumber_Gearbox = Service.GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            Shared.ApplicationParameters.ProductNumber_LinearUnit = Service.GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            Shared.ApplicationParameters.ProductNumber_Motor = Service.GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            Shared.ApplicationParameters.ProductNumber_TempSensor = Service.GetComObjectValue<int>(ComObjectType.PRODNOTEMPSENSOR);
            Shared.ApplicationParameters.ProductNumber_LimitSwitch = Service.GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);
            Shared.ApplicationParameters.TransmissionPosition = Service.GetComObjectValue<int>(ComObjectType.TRANSMISSIONPOSITION);

            foreach (PositionInfo positionInfo in Service.GetPositionDataListInternal()) {
                // Negative indices are skipped.
                if (positionInfo.Index < 0)
                    continue;

                // #3004 Datei wird nur für die Referenzierten perp gespeichert (Indexe 256..511) wenn noch mehr Nicht referenzierte da sind.
                List<int> refPos = Service.GetReferencingPositions(positionInfo.Index, false);
                // A position is left out only if nothing references it, it is invalid, and it lies
                // below index 256. Index 10 invalid and unreferenced is dropped; index 300 in the
                // same state is kept.
                if (refPos.Count == 0 && positionInfo.IsInvalid && positionInfo.Index < 256)
                    continue;

                // Round is applied to the listed object itself before it is stored.
                positionInfo.Round();

                Shared.Positions.Add(positionInfo);
            }
        }
        /// <summary>
        /// Writes this object as XML to filename; it mutates Project first, so the filled-in
        /// defaults remain on the object after writing.
        /// </summary>
        private void SerializeToXML(string filename) {
            XmlSerializer serializer = new XmlSerializer(typeof(IMDFile_V2));
            var namespaces = new XmlSerializerNamespaces();
            // An empty prefix-to-namespace pair stops XmlSerializer from adding the xsi and xsd
            // namespace declarations to the root.
            namespaces.Add("", "");

            if (String.IsNullOrWhiteSpace(Project.name))
                Project.name = "MotionSoft Project";

            // Only the file name part is used, e.g. a path ending in demo.iMS gives "MotionSoft
            // Auto Generated. File: 'demo.iMS'.".
            var FileName = Path.GetFileName(filename);
            if (String.IsNullOrWhiteSpace(Project.comment))
                Project.comment = "MotionSoft Auto Generated. File: '" + FileName + "'.";

            // StreamWriter creates or overwrites the file; exceptions here reach the caller.
            using (TextWriter writer = new StreamWriter(filename)) {
                serializer.Serialize(writer, this, namespaces);
            }
        }

        /// <summary>
        /// Parses filename into NewData and returns OK. On any read, clean-up or parse exception,
        /// NewData is null, the failure is logged, and IMD_IMS_Read_BadFormat is returned.
        /// </summary>
        internal static LogErrorCodes DeserializeFromXML(ControllerCore Service, string filename, out IMDFile_V2 NewData) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(IMDFile_V2));
                using (TextReader reader = new StreamReader(filename)) {
                    var xmlText = reader.ReadToEnd();

                    // Deletes self-closing elements whose tag text has no quote, dot, bracket or
                    // parenthesis. For example `<comment />` is removed but `<a x="1"/>` is kept.
                    // The field then keeps its initializer value instead of receiving an empty
                    // one, which for int fields would fail to parse.
                    var cleanedText = Regex.Replace(xmlText, @"<[a-zA-Z].[^(><.\"")]+/>", new MatchEvaluator(RemoveText));
                    // Also deletes empty open/close pairs such as `<name></name>`. The character
                    // class excludes angle brackets, so a match stays within two adjacent tags.
                    cleanedText = Regex.Replace(cleanedText, @"<[a-zA-Z].[^(><.\"")]+></[a-zA-Z].[^(><.\"")]+>", new MatchEvaluator(RemoveText));

                    // The cleaned string is re-encoded as UTF-8 and parsed from memory.
                    using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(new UTF8Encoding().GetBytes(cleanedText))) {
                        NewData = (IMDFile_V2)serializer.Deserialize(memStream);
                    }
                    return LogErrorCodes.OK;
                }
            }
            catch (Exception exc) {
                // The out parameter must be assigned on every path, so it is null when parsing
                // fails.
                NewData = null;
                Service.LogEvent("Reading iMD/iMS file failed", (int)LogErrorCodes.IMD_IMS_Read_BadFormat, true, LogType.Error, exc);
                return LogErrorCodes.IMD_IMS_Read_BadFormat;
            }
        }

        /// <summary>
        /// Match evaluator for both replacements; returning "" deletes each match.
        /// </summary>
        static string RemoveText(Match m) {
            return "";
        }

        /// <summary>
        /// Public write path: takes a fresh snapshot of Service and writes it. Constructor and file
        /// errors are both logged here and reported as IMD_IMS_Write_UnableToWrite.
        /// </summary>
        internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, string Filename) {
            try {
                new IMDFile_V2(Service).SerializeToXML(Filename);
                return LogErrorCodes.OK;
            }
            catch (Exception exc) {
                Service.LogEvent("Writing iMD/iMS file failed", (int)LogErrorCodes.IMD_IMS_Write_UnableToWrite, true, LogType.Error, exc);
                return LogErrorCodes.IMD_IMS_Write_UnableToWrite;
            }

        }

        /// <summary>
        /// XmlRoot only takes effect when a type is serialized as the root. As a member, each
        /// nested section is named after its field, e.g. Project, Shared, iMD, iMS.
        /// </summary>
        [XmlRoot("Project")]
        public class ItemIMDProjectSection
        {
            public string name = "";
            public string comment = "";
        }
        /// <summary>
        /// Filled from product-number ComObjects; an element missing from a file, or stripped as
        /// empty, leaves 0.
        /// </summary>
        [XmlRoot("ApplicationParameters")]
        public class ItemApplicationParametersInfo {
            public int ProductNumber_LinearUnit;
            public int ProductNumber_Gearbox;
            public int ProductNumber_Motor;
            public int ProductNumber_TempSensor;
            public int ProductNumber_LimitSwitch;
            public int TransmissionPosition;
        }
        /// <summary>
        /// Holds the application parameters and the filtered, rounded position list.
        /// </summary>
        [XmlRoot("Shared")]
        public class ItemSharedFileSection {
            public ItemApplicationParametersInfo ApplicationParameters = new ItemApplicationParametersInfo();
            public List<PositionInfo> Positions = new List<PositionInfo>();
        }
        /// <summary>
        /// All values are strings. Null fields are not written, and "" fields are written as empty
        /// elements, which the reader strips so the "" default comes back.
        /// </summary>
        [XmlRoot("DrivingProfileMotion")]
        public class ItemIMDDrivingProfileMotion
        {
            public string number;
            public string startPosition;
            public string targetPosition;
            public string relativeMovement;
            public string totalDistance;
            public string duration;
            public string initialVelocity;
            public string finalVelocity;
            public string maxVelocity;
            public string acceleration;
            public string jerk;
            public string type;
            public string isRelative;
            public string isRelativeMovementSet;
            public string isTargetPositionSet;
            public string isFinalVelocitySet;
            public string isMaxVelocitySet;
            public string isAccelerationSet;
            public string isDurationSet;
            public string isJerkSet;
            public string isJerkInPercentage;
            public string jerkInPercentage;
            public string hasChangeOfDirection;
            public string idLoad;
            public string name = "";
        }
        [XmlRoot("DrivingProfileLoads")]
        public class ItemIMDDrivingProfileLoad
        {
            public string id;
            public string weight;
            public string offsetX;
            public string offsetY;
            public string offsetZ;
            public string forceX;
            public string offsetYToForceX;
            public string offsetZToForceX;
            public string forceY;
            public string offsetXToForceY;
            public string offsetZToForceY;
            public string forceZ;
            public string offsetXToForceZ;
            public string offsetYToForceZ;
            public string name = "";
        }
        [XmlRoot("DrivingProfile")]
        public class ItemIMDDrivingProfile
        {
            public string travelRange;
            public string offsetReferencePoint;
            public string motionColumns;
            public string loadColumns;
            public string isValid;
            public string definedUnits = "";
            /// <summary>
            /// XmlElement on the lists writes each item as a repeated element directly inside
            /// DrivingProfile, with no wrapper element.
            /// </summary>
            [XmlElement("DrivingProfileMotions")]
            public List<ItemIMDDrivingProfileMotion> DrivingProfileMotions = new List<ItemIMDDrivingProfileMotion>();
            [XmlElement("DrivingProfileLoads")]
            public List<ItemIMDDrivingProfileLoad> DrivingProfileLoads = new List<ItemIMDDrivingProfileLoad>();
        }

        /// <summary>
        /// Written inside iMD as `&lt;Project&gt;` because of the field name in ItemIMDFileSection,
        /// not because of this attribute.
        /// </summary>
        [XmlRoot("Project")]
        public class ItemIMDParameterInfo
        {
            public string name = "";
            public string comment = "";
            public string type;
            public string mode;
            public string isDirty;
            public string repeatability;
            public string includeRackDriveUnits = "";
            public string includeToothBeltDriveUnits;
            public string includeChainDriveUnits = "";
            public string includeSpindleDriveUnits = "";
            public string includeMonophaseDevices;
            public string includeTriphaseDevices = "";
            public string exportLinearUnit = "";
            public string exportControl = "";
            public string exportMotor = "";
            public string exportTransmission = "";
            public string levelOfPollution;
            public string requiredLifespan;
            public string sledgeArrangement;
            public string linearUnitTilt;
            public string isDirectionOfTravelInverted;
            public string desiredStrokeLength = "";
            public string absoluteSpanningPath = "";
            public string relativeSpanningPath = "";

            //#3684 Parameter des richtigen Getriebees übertragen (position + orientation)
            public string transmissionPosition;
            public string isTransmissionMounted;
            public string transmissionOrientation;
            //#3688 Parameter des richtigen Motors übertragen (orientation)
            public string isMotorMounted;
            public string motorOrientation;
            public string isPreParameterized;
            public string linearUnitAccessory = "";
            public string controllerAccessory = "";
            public string maintenanceHolePosition;
            public string hasMotorBrake;
            public string maximumStrokeLength;
            public string amount;
            public string dutyCycle;
            public string isMotorSelected;
            public string isTransmissionSelected;
            public string isControllerSelected;
            public string isDriveSetSelected;
            public string isLimitSwitchSelected;
            public string isTempSensorSelected;
            public string idSelectedLinearUnit;
            public string idSelectedMotor;
            public string idSelectedTransmission;
            public string idSelectedController;
            public string idSelectedDriveSet;
            public string idSelectedLimitSwitch;
            public string idSelectedTempSensor;
            public string definedUnits = "";
            public ItemIMDDrivingProfile DrivingProfile = new ItemIMDDrivingProfile();
        }

        [XmlRoot("iMD")]
        public class ItemIMDFileSection
        {
            public ItemIMDParameterInfo Project = new ItemIMDParameterInfo();
        }

        /// <summary>
        /// Holds three lists: ComObjects, indexed array values and register writes, in the order
        /// the constructor adds them.
        /// </summary>
        [XmlRoot("iMS")]
        public class ItemIMSFileSection
        {
            public List<ComObjectInfo> ComObjects = new List<ComObjectInfo>();
            public List<ComObjectArrayInfo> ComObjectArrays = new List<ComObjectArrayInfo>();
            public List<ComObjectGeneric> RegisterWriter = new List<ComObjectGeneric>();
        }

    }
}
