/*
 * Maps a project file with an XML root named item_C_Series onto objects for XmlSerializer. The
 * file has an iMD section of project and driving-profile data kept entirely as strings, and an iMS
 * section of controller data that reads and writes its own XML. SerializeCurrentStateToXML builds
 * an instance from a ControllerCore's feed constant, product numbers, ComObjects and position
 * data, then writes it to a file. DeserializeFromXML reads a file's text, strips empty elements
 * with two regular expressions and deserializes the rest. Both entry points log any exception
 * through the service and return a LogErrorCodes value instead of throwing.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;

namespace item.ControllerCore
{
    [XmlRoot("item_C_Series")]
    public class IMDFile_V1
    {
        /// <summary>
        /// XmlRoot on a nested type applies only when that type is itself the root being
        /// serialized. Used as a list entry here, each motion appears as a DrivingProfileMotions
        /// element.
        /// </summary>
        [XmlRoot("DrivingProfileMotion")]
        public class ItemIMDDrivingProfileMotion
        {
            /// <summary>
            /// Every member is a string, so any text in the file loads without parsing; no value in
            /// these iMD classes is checked or converted.
            /// </summary>
            public String number;
            public String name = "";
            public String startPosition;
            public String targetPosition;
            public String relativeMovement;
            public String totalDistance;
            public String duration;
            public String initialVelocity;
            public String finalVelocity;
            public String maxVelocity;
            public String acceleration;
            public String jerk;
            public String type;
            public String isRelative;
            public String isRelativeMovementSet;
            public String isTargetPositionSet;
            public String isFinalVelocitySet;
            public String isMaxVelocitySet;
            public String isAccelerationSet;
            public String isDurationSet;
            public String isJerkSet;
            public String isJerkInPercentage;
            public String jerkInPercentage;
            public String hasChangeOfDirection;
            public String idLoad;

        }

        [XmlRoot("DrivingProfileLoads")]
        public class ItemIMDDrivingProfileLoad
        {
            public String id;
            public String name = "";
            public String weight;
            public String offsetX;
            public String offsetY;
            public String offsetZ;
            public String forceX;
            public String offsetYToForceX;
            public String offsetZToForceX;
            public String forceY;
            public String offsetXToForceY;
            public String offsetZToForceY;
            public String forceZ;
            public String offsetXToForceZ;
            public String offsetYToForceZ;
        }

        [XmlRoot("DrivingProfile")]
        public class ItemIMDDrivingProfile
        {
            public String travelRange;
            public String offsetReferencePoint;
            public String motionColumns;
            public String loadColumns;
            public String isValid;
            public String definedUnits = "";

            /// <summary>
            /// XmlElement on a list writes each entry as its own DrivingProfileMotions element
            /// directly under DrivingProfile, with no wrapping list element. Deserializing collects
            /// every such element in file order.
            /// </summary>
            [XmlElement("DrivingProfileMotions")]
            public List<ItemIMDDrivingProfileMotion> DrivingProfileMotions = new List<ItemIMDDrivingProfileMotion>();

            [XmlElement("DrivingProfileLoads")]
            public List<ItemIMDDrivingProfileLoad> DrivingProfileLoads = new List<ItemIMDDrivingProfileLoad>();

        };

        /// <summary>
        /// XmlSerializer omits string fields that are null but writes empty text as an empty
        /// element. The fields that default to "" therefore appear as empty elements in a file
        /// built in code, and DeserializeFromXML strips such elements again on reading, which
        /// leaves these defaults in place.
        /// </summary>
        [XmlRoot("Project")]
        public class ItemIMDParameterInfo
        {
            public  String type;
            public  String mode;
            public  String isDirty;
            public  String name = "";
            public  String comment = "";
            public  String repeatability;
            public  String includeMonophaseDevices;
            public  String includeToothBeltDriveUnits;
            public  String includeRackDriveUnits = "";
            public  String includeChainDriveUnits = "";
            public  String includeSpindleDriveUnits = "";
            public  String includeTriphaseDevices = "";
            public  String levelOfPollution;
            public  String requiredLifespan;
            public  String sledgeArrangement;
            public  String linearUnitTilt;
            public  String isDirectionOfTravelInverted;
            public  String exportLinearUnit = "";
            public  String exportControl = "";
            public  String exportMotor = "";
            public  String exportTransmission = "";
            public  String desiredStrokeLength = "";
            public  String absoluteSpanningPath = "";
            public  String relativeSpanningPath = "";
            public  String linearUnitAccessory = "";
            public  String controllerAccessory = "";
            public  String transmissionPosition;
            public  String isTransmissionMounted;
            public  String transmissionOrientation;
            public  String isMotorMounted;
            public  String motorOrientation;
            public  String isPreParameterized;
            public  String maintenanceHolePosition;
            public  String hasMotorBrake;
            public  String maximumStrokeLength;
            public  String amount;
            public  String dutyCycle;
            public  String isMotorSelected;
            public  String isTransmissionSelected;
            public  String isControllerSelected;
            public  String isDriveSetSelected;
            public  String isLimitSwitchSelected;
            public  String isTempSensorSelected;
            public  String idSelectedLinearUnit;
            public  String idSelectedMotor;
            public  String idSelectedTransmission;
            public  String idSelectedController;
            public  String idSelectedDriveSet;
            public  String idSelectedLimitSwitch;
            public  String idSelectedTempSensor;
            public  String definedUnits = "";

            /// <summary>
            /// Created here so that an instance built in code always has a profile; XmlSerializer
            /// replaces it when the file holds a DrivingProfile element.
            /// </summary>
            public ItemIMDDrivingProfile DrivingProfile = new ItemIMDDrivingProfile();

        };

        [XmlRoot("iMD")]
        public class ItemIMDFileSection
        {
            public ItemIMDParameterInfo Project = new ItemIMDParameterInfo();
        };

        /// <summary>
        /// One controller position record in integer units. Index is carried only in its element
        /// name, and Statusword is neither written nor read by ItemIMSFileSection.
        /// </summary>
        public class ControllerPositionInfo
        {
            public Int32 Index;

            public Int32 Controlword;
            public Int32 Statusword;
            public Int32 CurrentGain;
            public Int32 Successor;
            public Int32 EndposHigh;
            public Int32 EndposLow;
            public Int32 Speed;
            public Int32 Endspeed;
            public Int32 Accel;
            public Int32 Decel;
            public Int32 TriggerRemainingDistance;
            public Int32 TriggerRemainingTime;
            public Int32 StartDelay;
            public Int32 JerkFree;
            public Int32 Controlword2;
            public Int32 TorqueThreshold;
            public Int32 ToleranceTime;
        }

        [XmlRoot("ApplicationParameters")]
        public class ItemApplicationParametersInfo
        {
            public Double TotalFeedConstant;
            public Int32 ProductNumber_LinearUnit;
            public Int32 ProductNumber_Gearbox;
            public Int32 ProductNumber_Motor;

        }

        /// <summary>
        /// Implements IXmlSerializable so that ComObjects, a dictionary that XmlSerializer cannot
        /// handle, and the numbered position elements are written and read by hand.
        /// </summary>
        public class ItemIMSFileSection : IXmlSerializable
        {
            public ItemApplicationParametersInfo ApplicationParameters = new ItemApplicationParametersInfo();
            public Dictionary<ComObjectType,ComObjectInfo> ComObjects = new Dictionary<ComObjectType, ComObjectInfo>();
            public List<ControllerPositionInfo> Positions = new List<ControllerPositionInfo>();

            /// <summary>
            /// XmlSerializer needs no schema from this type to read or write it, so null is
            /// returned.
            /// </summary>
            public XmlSchema GetSchema() { return (null); }

            /// <summary>
            /// Requires ComObjects to already contain MOTIONTYPE; if it is missing the dictionary
            /// lookup throws KeyNotFoundException. The serializer has already written the iMS
            /// element around this content.
            /// TotalFeedConstant and the integers use ToString under the current culture.
            /// </summary>
            public void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("ApplicationParameters");
                
                writer.WriteElementString("MotionType", ComObjects[ComObjectType.MOTIONTYPE].Value);
                writer.WriteElementString("TotalFeedConstant", ApplicationParameters.TotalFeedConstant.ToString());

                writer.WriteElementString("prodno_linearunit", ApplicationParameters.ProductNumber_LinearUnit.ToString());
                writer.WriteElementString("prodno_gearbox", ApplicationParameters.ProductNumber_Gearbox.ToString());
                writer.WriteElementString("prodno_motor", ApplicationParameters.ProductNumber_Motor.ToString());
                writer.WriteEndElement();
                // The ComObjects are written as one named parameter group, which ReadXml below
                // reads back by their enum names.
                writer.WriteStartElement("DeviceParameters");
                foreach (ComObjectInfo c in ComObjects.Values) writer.WriteElementString(c.Name, c.Value);
                writer.WriteEndElement();
                // Each position becomes an element named from its Index padded to three digits.
                // For example, Index 7 gives Position_007, which ReadXml parses back from the
                // three characters after the prefix.
                foreach (ControllerPositionInfo x in Positions)
                {
                    writer.WriteStartElement("Position_" + x.Index.ToString("000"));
                    writer.WriteElementString("PositionControlword", x.Controlword.ToString());
                    writer.WriteElementString("PositionCurrentGain", x.CurrentGain.ToString());
                    writer.WriteElementString("PositionSuccessor", x.Successor.ToString());
                    writer.WriteElementString("PositionEndposHigh", x.EndposHigh.ToString());
                    writer.WriteElementString("PositionEndposLow", x.EndposLow.ToString());
                    writer.WriteElementString("PositionSpeed", x.Speed.ToString());
                    writer.WriteElementString("PositionEndspeed", x.Endspeed.ToString());
                    writer.WriteElementString("PositionAccel", x.Accel.ToString());
                    writer.WriteElementString("PositionDecel", x.Decel.ToString());
                    writer.WriteElementString("PositionTriggerRemainingDistance", x.TriggerRemainingDistance.ToString());
                    writer.WriteElementString("PositionTriggerRemainingTime", x.TriggerRemainingTime.ToString());
                    writer.WriteElementString("PositionStartDelay", x.StartDelay.ToString());
                    writer.WriteElementString("PositionJerkFree", x.JerkFree.ToString());
                    writer.WriteElementString("PositionControlword2", x.Controlword2.ToString());
                    writer.WriteElementString("PositionTorqueThreshold", x.TorqueThreshold.ToString());
                    writer.WriteElementString("PositionToleranceTime", x.ToleranceTime.ToString());
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Reads the iMS element child by child. ApplicationParameters fills
            /// ApplicationParameters; any element whose name starts with Position_ becomes one
            /// ControllerPositionInfo; every other element is read as a group of named ComObjects.
            /// Parsed items are added to the existing collections, so reading into an instance that
            /// already holds a ComObject of the same type throws.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                Boolean wasEmpty = reader.IsEmptyElement;
                if (wasEmpty)
                    return;
                // The wrapper must be named iMS, matching the field that XmlSerializer maps to
                // this class; any other name stops the whole read.
                if (reader.Name != "iMS") throw new Exception("Xml Error - iMS tag not found.");
                reader.ReadStartElement();
                reader.MoveToContent();

                // Each branch below must leave the reader on the next sibling or on the closing
                // iMS tag; otherwise this loop and the final ReadEndElement lose their place.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "ApplicationParameters":
                            reader.ReadStartElement();
                            reader.MoveToContent();
                            // Children are matched by name. MotionType, which WriteXml also writes
                            // here, has no case and falls to the skip branch, so its value comes
                            // back only from the ComObject group.
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // An exception while parsing one child, such as text that is not a
                                // valid double or int, is swallowed, and the field keeps its
                                // previous value.
                                try
                                {
                                    switch (reader.Name)
                                    {
                                        case "TotalFeedConstant": ApplicationParameters.TotalFeedConstant = reader.ReadElementContentAsDouble(); break;
                                        case "prodno_linearunit": ApplicationParameters.ProductNumber_LinearUnit = reader.ReadElementContentAsInt(); break;
                                        case "prodno_gearbox": ApplicationParameters.ProductNumber_Gearbox = reader.ReadElementContentAsInt(); break;
                                        case "prodno_motor": ApplicationParameters.ProductNumber_Motor = reader.ReadElementContentAsInt(); break;
                                        // Skips an unknown child that holds exactly one node, such
                                        // as a text value: start tag, that node, end tag.
                                        // DeserializeFromXML first removes the empty elements its
                                        // patterns match, which keeps this three-step skip in step
                                        // for them.
                                        default:
                                            reader.ReadStartElement();
                                            reader.Read();
                                            reader.ReadEndElement();
                                            break;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            reader.ReadEndElement();
                            break;
                        default:
                        {
                            if (reader.Name.StartsWith("Position_"))
                            {
                                // The three characters after the nine-character Position_ prefix
                                // give the index, so Position_012 yields 12. With fewer than three
                                // characters after the prefix Substring throws; with more, only
                                // the first three are read.
                                var index = Int32.Parse(reader.Name.Substring(9, 3));
                                var Pos = new ControllerPositionInfo() { Index = index };
                                reader.ReadStartElement();
                                reader.MoveToContent();
                                while(reader.NodeType != XmlNodeType.EndElement)
                                {
                                    switch (reader.Name)
                                    {
                                        case "PositionControlword": Pos.Controlword = reader.ReadElementContentAsInt(); break;
                                        case "PositionCurrentGain": Pos.CurrentGain = reader.ReadElementContentAsInt(); break;
                                        case "PositionSuccessor": Pos.Successor = reader.ReadElementContentAsInt(); break;
                                        case "PositionEndposHigh": Pos.EndposHigh = reader.ReadElementContentAsInt(); break;
                                        case "PositionEndposLow": Pos.EndposLow = reader.ReadElementContentAsInt(); break;
                                        case "PositionSpeed":Pos.Speed = reader.ReadElementContentAsInt(); break;
                                        case "PositionEndspeed": Pos.Endspeed = reader.ReadElementContentAsInt(); break;
                                        case "PositionAccel": Pos.Accel = reader.ReadElementContentAsInt(); break;
                                        case "PositionDecel": Pos.Decel = reader.ReadElementContentAsInt(); break;
                                        case "PositionTriggerRemainingDistance": Pos.TriggerRemainingDistance = reader.ReadElementContentAsInt(); break;
                                        case "PositionTriggerRemainingTime": Pos.TriggerRemainingTime = reader.ReadElementContentAsInt(); break;
                                        case "PositionStartDelay": Pos.StartDelay = reader.ReadElementContentAsInt(); break;
                                        case "PositionJerkFree": Pos.JerkFree = reader.ReadElementContentAsInt(); break;
                                        case "PositionControlword2": Pos.Controlword2 = reader.ReadElementContentAsInt(); break;
                                        case "PositionTorqueThreshold": Pos.TorqueThreshold = reader.ReadElementContentAsInt(); break;
                                        case "PositionToleranceTime": Pos.ToleranceTime = reader.ReadElementContentAsInt(); break;
                                        // Same skip pattern as in ApplicationParameters. Unlike
                                        // there, a failed number parse in this loop is not caught;
                                        // it leaves ReadXml and ends in the catch of
                                        // DeserializeFromXML.
                                        default:
                                            reader.ReadStartElement();
                                            reader.Read();
                                            reader.ReadEndElement();
                                            break;
                                    }

                                }
                                // The position is added in file order once its children are read;
                                // Positions is not sorted or checked for duplicate indices.
                                Positions.Add(Pos);
                                reader.ReadEndElement();
                            }
                            else
                            {
                                // Any other element, such as the DeviceParameters group written by
                                // WriteXml, is read as a list of ComObjects. Each child's element
                                // name identifies the type and its text is the value. ParamName is
                                // declared outside the try so that the error message can name the
                                // element that failed.
                                var ParamName = "";
                                var ParamValue = "";
                                reader.ReadStartElement();
                                reader.MoveToContent();

                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    try
                                    {
                                        ParamName = reader.Name; ParamValue = reader.ReadElementContentAsString();
                                        // First tries the element name as an enum member name,
                                        // which is how WriteXml writes them. Enum.TryParse is
                                        // case-sensitive here, so MOTIONTYPE matches but
                                        // MotionType does not.
                                        if (Enum.TryParse(ParamName, out ComObjectType ctype))
                                        {
                                            ComObjects.Add(ctype, new ComObjectInfo() { ID = (Int32)ctype, Name = ctype.ToString(), Value = ParamValue });
                                        }
                                        else
                                        {
                                            // Otherwise a fixed table maps alternative names to
                                            // enum members. VARIABLE marks "no match", so a name
                                            // missing from the table throws.
                                            ctype = ComObjectType.VARIABLE;

                                            switch (ParamName)
                                            {
                                                case "PhaseOrder": ctype = ComObjectType.MOTOR_PHASEORDER; break;
                                                case "ConfigWord21": ctype = ComObjectType.CONFIGWORD224; break;
                                                case "ResolverNumerator": ctype = ComObjectType.RESOLVER_NUMERATOR_X2A; break;
                                                case "ResolverDenominator": ctype = ComObjectType.RESOLVER_DENOMINATOR_X2A; break;
                                                case "SWEndswitchMinimumHigh": ctype = ComObjectType.SWENDSWITCHMINIMUMH; break;
                                                case "SWEndswitchMinimumLow": ctype = ComObjectType.SWENDSWITCHMINIMUML; break;
                                                case "SWEndswitchMaximumHigh": ctype = ComObjectType.SWENDSWITCHMAXIMUMH; break;
                                                case "SWEndswitchMaximumLow": ctype = ComObjectType.SWENDSWITCHMAXIMUML; break;
                                                case "OverSpeedProtection": ctype = ComObjectType.DURCHDREHSCHUTZ; break;
                                                case "FSMDiscrepancyTime": ctype = ComObjectType.FSMDISKREPANZZEIT; break;
                                                case "ShutdownFollowingErrorHigh": ctype = ComObjectType.SCHLEPPFEHLERGRENZEH; break;
                                                case "ShutdownFollowingErrorLow": ctype = ComObjectType.SCHLEPPFEHLERGRENZEL; break;
                                                case "SpeedLimitPositive": ctype = ComObjectType.DREHZAHLGRENZEPOSITIV; break;
                                                case "SpeedLimitNegative": ctype = ComObjectType.DREHZAHLGRENZENEGATIV; break;
                                                case "PositioningRangeDecel": ctype = ComObjectType.SWENDSWITCHMINDECEL; break;
                                                case "HWLimitswitchDecel": ctype = ComObjectType.HWENDSWITCHDECEL; break;
                                                case "QuickStopDecel": ctype = ComObjectType.NOTHALTDECEL; break;
                                            }

                                            if (ctype != ComObjectType.VARIABLE)
                                                ComObjects.Add(ctype, new ComObjectInfo() { ID = (Int32)ctype, Name = ctype.ToString(), Value = ParamValue });
                                            else
                                                throw new Exception("Xml Error - ComObject '" + ParamName + "' not found.");
                                        }

                                    }
                                    catch
                                    {
                                        // Every failure in this step (an unknown name, a duplicate
                                        // key from Dictionary.Add or a read error) is reported
                                        // with the same not-found message, and the original
                                        // exception is dropped.
                                        throw new Exception("Xml Error - ComObject '" + ParamName + "' not found.");
                                    }

                                }
                                reader.ReadEndElement();

                            }
                            break;
                        }
                    }
                }
                // Consumes the closing iMS tag, so XmlSerializer continues after this element.
                reader.ReadEndElement();
            }
        };

        public String FileType;
        public String Version;

        public ItemIMDFileSection iMD = new ItemIMDFileSection();

        public ItemIMSFileSection iMS = new ItemIMSFileSection();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor and calls it before filling fields. A
        /// file without FileType or Version elements therefore still yields iMSUnits and 1.
        /// </summary>
        public IMDFile_V1()
        {
            FileType = "iMSUnits";
            Version = "1";
        }

        /// <summary>
        /// Builds only the iMS section from the service's current state; iMD keeps its empty
        /// defaults. The feed constant is stored as returned by ConvertDoubleToControllerINT, so
        /// the file holds that converted number rather than Service.TotalFeedConstant itself.
        /// </summary>
        public IMDFile_V1(ControllerCore Service)
            :this()
        {
            iMS.ApplicationParameters.TotalFeedConstant = ComObject.ConvertDoubleToControllerINT(ComUnitType.FEEDCONSTANT, Service.TotalFeedConstant, 1, 1);
            // The product numbers are flagged NOTSAVEDTOIMS, so they are taken here and not from
            // the ComObjects below.
            iMS.ApplicationParameters.ProductNumber_LinearUnit = Service.GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);
            iMS.ApplicationParameters.ProductNumber_Gearbox = Service.GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            iMS.ApplicationParameters.ProductNumber_Motor = Service.GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);

            // ComObjects are visited in ascending numeric ID. Array objects, those flagged
            // NOTSAVEDTOIMS and those with Index 0 are left out; the rest are keyed by ID, so two
            // objects with one ID make Add throw, which SerializeCurrentStateToXML reports as a
            // write error.
            foreach (var com in Service.GetComObjectListInternal().OrderBy(x => (Int32)x.ID))
            {
                if (com.HasFlag(ComStatusFlags.ISARRAY) || com.HasFlag(ComStatusFlags.NOTSAVEDTOIMS) || com.Index == 0)
                {
                    continue;
                }
                iMS.ComObjects.Add(com.ID, ComObjectInfo.CreateFromComObject(com));
            }
            foreach (var pos in Service.GetPositionDataListInternal())
            {
                // Each position is converted with the service's feed and torque constants into the
                // integer record that WriteXml emits.
                var p = PositionInfo.ConvertToControllerPosition(pos, Service.TotalFeedConstant, Service.TorqueConstant);
                iMS.Positions.Add(p);
            }
        }

        /// <summary>
        /// The empty prefix and namespace stop XmlSerializer from adding xsi and xsd namespace
        /// declarations to the root element. StreamWriter creates or overwrites the file, and any
        /// exception goes to the caller.
        /// </summary>
        private void SerializeToXML(String filename)
        {
            var serializer = new XmlSerializer(typeof(IMDFile_V1));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            using (TextWriter textWriter = new StreamWriter(filename))
            {
                serializer.Serialize(textWriter, this, ns);
            }
        }
        internal static LogErrorCodes DeserializeFromXML(ControllerCore Service, String filename, out IMDFile_V1 NewData)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(IMDFile_V1));
                using (TextReader textReader = new StreamReader(filename))
                {
                    var xmlText = textReader.ReadToEnd();
                    // Removes self-closing elements such as <comment/> whose tag after its second
                    // character holds none of the characters excluded by the class, such as angle
                    // brackets, dots or parentheses. Dropping them lets XmlSerializer keep field
                    // defaults and spares ReadXml empty children that its read steps do not
                    // handle.
                    var cleanedText = Regex.Replace(xmlText, @"<[a-zA-Z].[^(><.\x22)]+/>", RemoveText);
                    // Then removes element pairs with nothing between start and end tag, for
                    // example <name></name>. The two tag names are not compared, and whitespace
                    // between the tags prevents a match.
                    cleanedText = Regex.Replace(cleanedText, @"<[a-zA-Z].[^(><.\x22)]+></[a-zA-Z].[^(><.\x22)]+>", RemoveText);

                    // The cleaned text is parsed from its UTF-8 bytes. The file's own encoding
                    // matters only when StreamReader decodes it, which detects a byte order mark
                    // and otherwise assumes UTF-8.
                    using (var ms = new MemoryStream(new UTF8Encoding().GetBytes(cleanedText)))
                        NewData = (IMDFile_V1)serializer.Deserialize(ms);

                    return LogErrorCodes.OK;
                }
            }
            catch (Exception E)
            {
                // On any failure the out value is null and the error is logged before the code is
                // returned. Callers must check the code; no exception reaches them.
                NewData = null;
                Service.LogEvent("Reading iMD/iMS file failed", (int)LogErrorCodes.IMD_IMS_Read_BadFormat, true, Logger.LogType.Error, E);
                return LogErrorCodes.IMD_IMS_Read_BadFormat;
            }
        }
        /// <summary>
        /// MatchEvaluator for both replacements; it turns every match into nothing.
        /// </summary>
        private static String RemoveText(Match m) { return ""; }

        /// <summary>
        /// Builds a snapshot of the service and writes it. A failure in either step, including a
        /// missing MOTIONTYPE in WriteXml, is logged and reported as IMD_IMS_Write_UnableToWrite.
        /// </summary>
        internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, String Filename)
        {
            try
            {
                var NewData = new IMDFile_V1(Service);
                NewData.SerializeToXML(Filename);
                return LogErrorCodes.OK;
            }
            catch (Exception E)
            {
                Service.LogEvent("Writing iMD/iMS file failed", (int)LogErrorCodes.IMD_IMS_Write_UnableToWrite, true, Logger.LogType.Error, E);
                return LogErrorCodes.IMD_IMS_Write_UnableToWrite;
            }
        }

        /// <summary>
        /// When serialized by XmlSerializer, ID, Name and Value are written as XML attributes under
        /// the type name ComObject. ItemIMSFileSection itself writes only Name and Value, as
        /// element name and text.
        /// </summary>
        [XmlType(TypeName = "ComObject")]
        public class ComObjectInfo
        {
            [XmlAttribute]
            public Int32 ID;
            [XmlAttribute]
            public String Name;
            [XmlAttribute]
            public String Value;

            /// <summary>
            /// Name is the enum member name of the ID, which ReadXml later matches with
            /// Enum.TryParse. Value is the text from ToString on GetValueForController.
            /// </summary>
            internal static ComObjectInfo CreateFromComObject(ComObject Data)
            {
                ComObjectInfo ret = new ComObjectInfo();
                ret.ID = (Int32)Data.ID;
                ret.Name = Data.ID.ToString();
                ret.Value = Data.GetValueForController().ToString();
                return ret;
            }
        };
    }

}
