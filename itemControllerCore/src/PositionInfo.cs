/*
 * Holds one positioning record for a controller: motion values as doubles, two bit-flag control
 * words and a packed successor number. It is XML-serialized as a "Position" element, and the
 * control words are written as plain unsigned integers through proxy properties. Read-only views
 * decode PosMode, WPMode and SuccessorMode from Controlword bits, and Successor1/Successor2 split
 * Successor into two byte fields. The two static converters move values between this class and the
 * raw integer IMDFile_V1.ControllerPositionInfo, scaling them with the feed and torque constants,
 * while Clone and Round give a copy and a two-decimal normalization.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace item.ControllerCore
{
    /// <summary>
    /// The XML element for each instance is named "Position" rather than after the class name.
    /// </summary>
    [XmlType(TypeName = "Position")]
    public class PositionInfo
    {
        /// <summary>
        /// Serialized as an attribute, not a child element; -1 is the value before any index is
        /// assigned.
        /// </summary>
        [XmlAttribute]
        public int Index { get; set; } = -1;

        /// <summary>
        /// Kept out of XML directly; the enum is written through ControlwordInt32 as an unsigned
        /// number.
        /// </summary>
        [XmlIgnore]
        public PositionControlword Controlword { get; set; } = 0;

        /// <summary>
        /// Serialized through Controlword2Int32 in the same way as Controlword.
        /// </summary>
        [XmlIgnore]
        public PositionControlword2 Controlword2 { get; set; } = 0;

        public double CurrentGain { get; set; } = 0;

        public double Endpos { get; set; } = 0;

        /// <summary>
        /// Speed, Accel, Decel and JerkFree start at non-zero defaults; the other motion values
        /// start at zero.
        /// </summary>
        public double Speed { get; set; } = 100;

        public double Endspeed { get; set; } = 0;

        public double Accel { get; set; } = 1000;

        public double Decel { get; set; } = 1000;

        public double TriggerRemainingDistance { get; set; } = 0;

        public double TriggerRemainingTime { get; set; } = 0;

        public double StartDelay { get; set; } = 0;

        public double JerkFree { get; set; } = 5;

        public double TorqueThreshold { get; set; } = 0;

        public double ToleranceTime { get; set; } = 0;

        /// <summary>
        /// Packed field: bits 0-7 are read as Successor1 and bits 16-23 as Successor2.
        /// </summary>
        public uint Successor { get; set; } = 0;


        /// <summary>
        /// These timestamps start at DateTime.MinValue, earlier than any real time, and are not
        /// copied by Clone.
        /// </summary>
        [XmlIgnore]
        internal DateTime LastReadCompletely { get; set; } = DateTime.MinValue;

        [XmlIgnore]
        internal DateTime LastReadSuccessor { get; set; } = DateTime.MinValue;

        [XmlIgnore]
        internal DateTime LastReadEndpos { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The FeedConstant argument is not read; the instance gets the same defaults as the
        /// parameterless constructor.
        /// </summary>
        public PositionInfo(double FeedConstant)
        {
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances during
        /// deserialization.
        /// </summary>
        public PositionInfo()
        {
        }

        /// <summary>
        /// Derived from Controlword only; the empty setter means the mode can be changed only by
        /// editing Controlword.
        /// </summary>
        [XmlIgnore]
        public PositioningMode PosMode
        { 
            get
            {
                // StartPositioningMode2 is checked first, so when both mode bits are set the
                // result is PosAppend.
                if (Controlword.HasFlag(PositionControlword.StartPositioningMode2))
                    return PositioningMode.PosAppend;
                else if (Controlword.HasFlag(PositionControlword.StartPositioningMode1))
                    return PositioningMode.PosReplace;

                // Neither start-mode bit set gives PosIgnore.
                return PositioningMode.PosIgnore;
            }
            private set { }
        }

        [XmlIgnore]
        public PositioningMode WPMode
        {
            get
            {
                // Decodes the three StartWP bits as a combination: all three gives
                // WPAppendAfterSet, only bit 3 gives WPIgnore, bits 1 and 3 give WPReplace, bits 2
                // and 3 give WPAppendAfterWP. Every combination with bit 3 clear falls through to
                // the final return.
                if ((Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && 
                     Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && 
                     Controlword.HasFlag(PositionControlword.StartWPPositioningMode3)))
                    return PositioningMode.WPAppendAfterSet;
                else if (!Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && 
                         !Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && 
                          Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPIgnore;
                else if (Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && 
                        !Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) &&  
                         Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPReplace;
                else if(!Controlword.HasFlag(PositionControlword.StartWPPositioningMode1) && 
                         Controlword.HasFlag(PositionControlword.StartWPPositioningMode2) && 
                         Controlword.HasFlag(PositionControlword.StartWPPositioningMode3))
                    return PositioningMode.WPAppendAfterWP;

                // default to WPEndAfterSet
                return PositioningMode.WPEndAfterSet;
            }
            private set { }
        }

        /// <summary>
        /// Visible to XmlSerializer as the "Controlword" element, but hidden from IntelliSense and
        /// property grids so code works with the typed Controlword.
        /// </summary>
        [XmlElement("Controlword")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public uint ControlwordInt32
        {
            // A cast both ways, so every bit of the enum value round-trips through XML unchanged.
            get { return (uint)Controlword; }
            set { Controlword = (PositionControlword)value; }
        }

        [XmlElement("Controlword2")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public uint Controlword2Int32
        {
            get { return (uint)Controlword2; }
            set { Controlword2 = (PositionControlword2)value; }
        }

        /// <summary>
        /// Low byte of Successor; for Successor = 0x00050003 this reads 3.
        /// </summary>
        [XmlIgnore]
        public uint Successor1
        {
            get { return Successor & 0xFF; }
            // Rebuilds Successor from Successor2 and the new value, so bits 8-15 and 24-31 end up
            // cleared. With Successor = 0x00050003, setting 7 gives (5 << 16) + 7 = 0x00050007.
            // The value is added unmasked, so anything above 0xFF carries into higher bits.
            set { Successor = (Successor2 << 16) + value; }
        }

        /// <summary>
        /// Bits 16-23 of Successor shifted down; for 0x00050003 this reads 5.
        /// </summary>
        [XmlIgnore]
        public uint Successor2
        {
            get
            {
                // Mask bits 16 to 23
                uint retVal = Successor & 0xFF0000;
                if (retVal != 0)
                    retVal = retVal >> 16;

                return retVal;
            }
            // Mirror of the Successor1 setter: the new value goes to bits 16 and up and the low
            // byte is kept.
            set { Successor = (value << 16) + Successor1; }
        }

        /// <summary>
        /// Reads and writes the same Controlword bits as WPMode, so changing it also changes what
        /// WPMode reports.
        /// </summary>
        [XmlIgnore]
        public SuccessorMode SuccessorMode
        {
            get
            {
                // 28 is 4 + 8 + 16, so the mode depends only on those three bits: all three set
                // means Static, only 16 set means Dynamic, and any other pattern means None.
                uint sm = (uint)Controlword & 28u;
                if (sm == 28u)
                    return SuccessorMode.Static; 
                else if (sm == 16u)
                    return SuccessorMode.Dynamic;

                return SuccessorMode.None;
            }
            set {
                switch (value)
                {
                    case SuccessorMode.None:
                        // Keeps only the listed flags. The three StartWP flags are not in the
                        // list, so they are cleared, and WPMode then falls back to WPEndAfterSet.
                        Controlword = Controlword & (
                            PositionControlword.StartPositioningMode1 |
                            PositionControlword.StartPositioningMode2 |
                            PositionControlword.CantStopAfterSet |
                            PositionControlword.PositioningType1 |
                            PositionControlword.PositioningType2 |
                            PositionControlword.TurnDirection1 |
                            PositionControlword.TurnDirection2 |
                            PositionControlword.SynchronizationFlyingSawOn |
                            PositionControlword.AutoStopOn |
                            PositionControlword.TargetSWEndswitch |
                            PositionControlword.ReservedProfileSpeed |
                            PositionControlword.IsBackwardMovementForbidden |
                            PositionControlword.IsEndSwitchIgnored |
                            PositionControlword.TargetPositionFIFO |
                            PositionControlword.TargetPositionAIN0 |
                            PositionControlword.TargetPositionReserved1 |
                            PositionControlword.TargetPositionReserved2 |
                            PositionControlword.Reserved1 |
                            PositionControlword.Reserved2 |
                            PositionControlword.Reserved3 |
                            PositionControlword.CalculateJerkfreeOnStart |
                            PositionControlword.IsStartingContinuously |
                            PositionControlword.ClampToLimitSwitches |
                            PositionControlword.DisablePositioningErrorCheck |
                            PositionControlword.Reserved4 |
                            PositionControlword.Reserved5 |
                            PositionControlword.Reserved6 |
                            PositionControlword.Reserved7 |
                            PositionControlword.Reserved8
                           );
                        break;
                    case SuccessorMode.Static:
                        // Sets all three StartWP flags, which WPMode reads as WPAppendAfterSet.
                        // All other bits are left as they are.
                        Controlword |= (
                            PositionControlword.StartWPPositioningMode1 |
                            PositionControlword.StartWPPositioningMode2 |
                            PositionControlword.StartWPPositioningMode3
                          );
                        break;
                    case SuccessorMode.Dynamic:
                        // Applies the same mask as the None case and then adds 16, giving the
                        // pattern the getter reads as Dynamic.
                        Controlword = (PositionControlword)((int)(Controlword & (
                            PositionControlword.StartPositioningMode1 |
                            PositionControlword.StartPositioningMode2 |
                            PositionControlword.CantStopAfterSet |
                            PositionControlword.PositioningType1 |
                            PositionControlword.PositioningType2 |
                            PositionControlword.TurnDirection1 |
                            PositionControlword.TurnDirection2 |
                            PositionControlword.SynchronizationFlyingSawOn |
                            PositionControlword.AutoStopOn |
                            PositionControlword.TargetSWEndswitch |
                            PositionControlword.ReservedProfileSpeed |
                            PositionControlword.IsBackwardMovementForbidden |
                            PositionControlword.IsEndSwitchIgnored |
                            PositionControlword.TargetPositionFIFO |
                            PositionControlword.TargetPositionAIN0 |
                            PositionControlword.TargetPositionReserved1 |
                            PositionControlword.TargetPositionReserved2 |
                            PositionControlword.Reserved1 |
                            PositionControlword.Reserved2 |
                            PositionControlword.Reserved3 |
                            PositionControlword.CalculateJerkfreeOnStart |
                            PositionControlword.IsStartingContinuously |
                            PositionControlword.ClampToLimitSwitches |
                            PositionControlword.DisablePositioningErrorCheck |
                            PositionControlword.Reserved4 |
                            PositionControlword.Reserved5 |
                            PositionControlword.Reserved6 |
                            PositionControlword.Reserved7 |
                            PositionControlword.Reserved8
                           )) + 16);
                        break;
                    // Any other enum value leaves Controlword unchanged.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// An end position of exactly 0 is what marks a record as invalid, so no separate flag is
        /// stored.
        /// </summary>
        [XmlIgnore]
        public bool IsInvalid { 
            get { return Endpos == 0; }
            internal set
            {
                if (value)
                {
                    // Marking the record invalid discards the stored end position.
                    Endpos = 0;
                }
                else
                {
                    // Clearing the flag keeps a non-zero Endpos and changes only 0 to the smallest
                    // non-zero step, 0.001. Round() turns 0.001 back into 0.00, which makes the
                    // record invalid again.
                    if (Endpos == 0)
                        Endpos = 0.001;
                }
            }
        }

        /// <summary>
        /// Copies every serialized value into a new instance; the LastRead timestamps stay at
        /// DateTime.MinValue in the copy.
        /// </summary>
        internal PositionInfo Clone()
        {
            PositionInfo cp = new PositionInfo()
            {
                Index = this.Index,
                Controlword = this.Controlword,
                Controlword2 = this.Controlword2,
                CurrentGain = this.CurrentGain,
                Endpos = this.Endpos,
                Speed = this.Speed,
                Endspeed = this.Endspeed,
                Accel = this.Accel,
                Decel = this.Decel,
                TriggerRemainingDistance = this.TriggerRemainingDistance,
                TriggerRemainingTime = this.TriggerRemainingTime,
                StartDelay = this.StartDelay,
                JerkFree = this.JerkFree,
                TorqueThreshold = this.TorqueThreshold,
                ToleranceTime = this.ToleranceTime,
                Successor = this.Successor
            };

            return cp;
        }

        /// <summary>
        /// Rounds every double to two decimals, with midpoints rounded away from zero: 12.125
        /// becomes 12.13 and -12.125 becomes -12.13. Index, the control words and Successor are not
        /// changed.
        /// </summary>
        internal void Round()
        {
            CurrentGain = Math.Round(CurrentGain, 2, MidpointRounding.AwayFromZero);
            Endpos = Math.Round(Endpos, 2, MidpointRounding.AwayFromZero);
            Speed = Math.Round(Speed, 2, MidpointRounding.AwayFromZero);
            Endspeed = Math.Round(Endspeed, 2, MidpointRounding.AwayFromZero);
            Accel = Math.Round(Accel, 2, MidpointRounding.AwayFromZero);
            Decel = Math.Round(Decel, 2, MidpointRounding.AwayFromZero);
            TriggerRemainingDistance = Math.Round(TriggerRemainingDistance, 2, MidpointRounding.AwayFromZero);
            TriggerRemainingTime = Math.Round(TriggerRemainingTime, 2, MidpointRounding.AwayFromZero);
            StartDelay = Math.Round(StartDelay, 2, MidpointRounding.AwayFromZero);
            JerkFree = Math.Round(JerkFree, 2, MidpointRounding.AwayFromZero);
            TorqueThreshold = Math.Round(TorqueThreshold, 2, MidpointRounding.AwayFromZero);
            ToleranceTime = Math.Round(ToleranceTime, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Builds an instance from raw controller integers. The Index argument is used, not
        /// Data.Index. Distance, speed and acceleration values are scaled with TotalFeedConstant,
        /// time and gain values with 1, and TorqueThreshold uses both constants.
        /// </summary>
        internal static PositionInfo CreateFromControllerPosition(int Index, IMDFile_V1.ControllerPositionInfo Data, double TotalFeedConstant, double TorqueConstant)
        {
            // Endpos is the only value built from two raw words: EndposHigh is combined with
            // EndposLow cast to uint.
            PositionInfo Info = new PositionInfo()
            {
                Index = Index,
                Controlword = (PositionControlword)Data.Controlword,
                Controlword2 = (PositionControlword2)Data.Controlword2,
                CurrentGain = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TORQUEFEEDFORWARD, Data.CurrentGain, 0, 1, 1),
                Endpos = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.POSH, Data.EndposHigh, (uint)Data.EndposLow, TotalFeedConstant, 1),
                Speed = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.SPEED, Data.Speed, 0, TotalFeedConstant, 1),
                Endspeed = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.SPEED, Data.Endspeed, 0, TotalFeedConstant, 1),
                Accel = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.ACCEL, Data.Accel, 0, TotalFeedConstant, 1),
                Decel = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.ACCEL, Data.Decel, 0, TotalFeedConstant, 1),
                TriggerRemainingDistance = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.POS, Data.TriggerRemainingDistance, 0, TotalFeedConstant, 1),
                TriggerRemainingTime = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.TriggerRemainingTime, 0, 1, 1),
                StartDelay = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.StartDelay, 0, 1, 1),
                JerkFree = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.JerkFree, 0, 1, 1),
                TorqueThreshold = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TORQUE, Data.TorqueThreshold, 0, TotalFeedConstant, TorqueConstant),
                ToleranceTime = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.TIME, Data.ToleranceTime, 0, 1, 1),
                Successor = (uint)(Data.Successor),
            };

            return Info;
        }

        /// <summary>
        /// Inverse of CreateFromControllerPosition, using the same unit types and scale factors for
        /// each value. The control words and Successor are copied as plain integer casts.
        /// </summary>
        internal static IMDFile_V1.ControllerPositionInfo ConvertToControllerPosition(PositionInfo Data, double TotalFeedConstant, double TorqueConstant)
        {
            // Endpos is converted twice, once as POSH and once as POSL, to fill the high and low
            // words that CreateFromControllerPosition joins again.
            IMDFile_V1.ControllerPositionInfo Info = new IMDFile_V1.ControllerPositionInfo()
            {
                Index = Data.Index,
                Controlword = (int)Data.Controlword,
                Controlword2 = (int)Data.Controlword2,
                CurrentGain = ComObject.ConvertDoubleToControllerINT(ComUnitType.TORQUEFEEDFORWARD, Data.CurrentGain, 1, 1),

                EndposHigh = ComObject.ConvertDoubleToControllerINT(ComUnitType.POSH, Data.Endpos, TotalFeedConstant, 1),
                EndposLow = ComObject.ConvertDoubleToControllerINT(ComUnitType.POSL, Data.Endpos, TotalFeedConstant, 1),
                Speed = ComObject.ConvertDoubleToControllerINT(ComUnitType.SPEED, Data.Speed, TotalFeedConstant, 1),
                Endspeed = ComObject.ConvertDoubleToControllerINT(ComUnitType.SPEED, Data.Endspeed, TotalFeedConstant, 1),
                Accel = ComObject.ConvertDoubleToControllerINT(ComUnitType.ACCEL, Data.Accel, TotalFeedConstant, 1),
                Decel = ComObject.ConvertDoubleToControllerINT(ComUnitType.ACCEL, Data.Decel, TotalFeedConstant, 1),
                TriggerRemainingDistance = ComObject.ConvertDoubleToControllerINT(ComUnitType.POS, Data.TriggerRemainingDistance, TotalFeedConstant, 1),
                TriggerRemainingTime = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.TriggerRemainingTime, 1, 1),
                StartDelay = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.StartDelay, 1, 1),
                JerkFree = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.JerkFree, 1, 1),
                TorqueThreshold = ComObject.ConvertDoubleToControllerINT(ComUnitType.TORQUE, Data.TorqueThreshold, TotalFeedConstant, TorqueConstant),
                ToleranceTime = ComObject.ConvertDoubleToControllerINT(ComUnitType.TIME, Data.ToleranceTime, 1, 1),
                Successor = (int)Data.Successor,
            };

            return Info;
        }
    }
}
