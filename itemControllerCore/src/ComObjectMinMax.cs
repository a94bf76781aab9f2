/*
 * Collects the min/max limits of the core's ComObjects that narrow their input type's full range,
 * and writes them to or reads them from an XML file rooted at MinMaxFile. The constructor that
 * takes a ControllerCore does the filtering. SerializeCurrentStateToXML builds such an instance,
 * writes it, and turns any write failure into a logged MIN_MAX_Write_UnableToWrite code.
 * DeserializeFromXML returns an empty instance instead of throwing when the stream can't be read
 * or parsed.
 */
using item.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using item.Logger;

namespace item.ControllerCore
{
    [XmlRoot("MinMaxFile")]
    public class ComObjectMinMax
    {
        [XmlType(TypeName = "ComObject")]
        public class MinMaxInfo
        {
            [XmlAttribute]
            public ComObjectType ID { get; set; } = 0;
            [XmlAttribute]
            public int Min { get; set; } = 0;
            [XmlAttribute]
            public int Max { get; set; } = 0;
        }

        public List<MinMaxInfo> ComObjects = new List<MinMaxInfo>();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances during
        /// DeserializeFromXML.
        /// </summary>
        public ComObjectMinMax() { }

        public ComObjectMinMax(ControllerCore Service)
        {
            foreach (ComObject Entry in Service.GetComObjectListInternal())
            {
                // An entry is left out if either limit is flagged unreadable, because its
                // iMinValue/iMaxValue would not hold a real limit.
                if (Entry.HasFlag(ComStatusFlags.MINNOTREADABLE) || Entry.HasFlag(ComStatusFlags.MAXNOTREADABLE))
                    continue;

                // Entries with Index 0 are left out of the file.
                if (Entry.Index == 0)
                    continue;

                // An entry is skipped when its limits span its whole input type. For example, an
                // int entry with int.MinValue..int.MaxValue or a byte entry with 0..255 is
                // dropped. Types not listed here are always kept.
                if (Entry.InVariableType == typeof(int))
                {
                    if (Entry.iMinValue == int.MinValue && Entry.iMaxValue == int.MaxValue)
                        continue;
                }
                else if (Entry.InVariableType == typeof(uint))
                {
                    // For uint the full-range maximum is compared with -1, which is the all-ones
                    // value seen as a signed int.
                    if (Entry.iMinValue == 0 && Entry.iMaxValue == -1)
                        continue;
                }
                else if (Entry.InVariableType == typeof(ushort))
                {
                    if (Entry.iMinValue == 0 && Entry.iMaxValue == ushort.MaxValue)
                        continue;
                }
                else if (Entry.InVariableType == typeof(byte))
                {
                    if (Entry.iMinValue == 0 && Entry.iMaxValue == byte.MaxValue)
                        continue;
                }

                ComObjects.Add(new MinMaxInfo()
                {
                    ID = Entry.ID,
                    Min = Entry.iMinValue,
                    Max = Entry.iMaxValue
                });
            }
        }

        private void SerializeToXML(string filename)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ComObjectMinMax));
            XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
            // Adding an empty prefix and namespace stops XmlSerializer from writing the default
            // xsi/xsd namespace declarations on the root element.
            xsn.Add("", "");
            using (TextWriter writer = new StreamWriter(filename))
            {
                xs.Serialize(writer, this, xsn);
            }
        }
        public static ComObjectMinMax DeserializeFromXML(Stream StreamData)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(ComObjectMinMax));

                // Disposing the reader also closes StreamData, so the caller's stream can't be
                // used after this call.
                using (StreamReader reader = new StreamReader(StreamData))
                {
                    return (ComObjectMinMax)xs.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // Any failure, including malformed XML, yields an empty list. Callers therefore
                // can't tell a broken file from one with no entries.
                return new ComObjectMinMax();
            }
        }

        internal static LogErrorCodes SerializeCurrentStateToXML(ControllerCore Service, string Filename)
        {
            try
            {
                new ComObjectMinMax(Service).SerializeToXML(Filename);
                return LogErrorCodes.OK;
            }
            catch (Exception ex)
            {
                // The exception is logged with the write error code, and that code is returned
                // rather than thrown.
                Service.LogEvent("Writing min/max file failed", (int)LogErrorCodes.MIN_MAX_Write_UnableToWrite, true, LogType.Error, ex);
                return LogErrorCodes.MIN_MAX_Write_UnableToWrite;
            }
        }
    }
}
