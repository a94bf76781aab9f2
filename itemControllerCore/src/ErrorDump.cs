/*
 * Collects controller error and warning entries in two lists and writes them to or reads them from
 * XML with XmlSerializer. The two description types carry the same fields; their XmlType names
 * make each entry appear as an Error or Warning element, and fields marked XmlAttribute become
 * attributes of that element. Add sorts an incoming object into the matching list. The serialize
 * and deserialize methods each build a serializer for the whole ErrorDump, so both lists travel in
 * one document.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace item.ControllerCore
{
    [XmlType("Error")]
    public class ErrorDescription
    {
        [XmlAttribute]
        public int Index;
        [XmlAttribute]
        public string Time;
        [XmlAttribute]
        public string Code;
        [XmlAttribute]
        public string Msg;
        /// <summary>
        /// Excluded from XML together with TimeValue, so both read back as 0 from a deserialized
        /// dump.
        /// </summary>
        [XmlIgnore]
        public UInt32 ErrorValue;
        [XmlIgnore]
        public UInt32 TimeValue;
        [XmlAttribute]
        public UInt32 Const;
        [XmlAttribute]
        public UInt32 Info;
        [XmlAttribute]
        public UInt32 Info2;
    }

    [XmlType("Warning")]
    public class WarningDescription
    {
        [XmlAttribute]
        public int Index;
        [XmlAttribute]
        public string Time;
        [XmlAttribute]
        public string Code;
        [XmlAttribute]
        public string Msg;
        [XmlIgnore]
        public UInt32 ErrorValue;
        [XmlIgnore]
        public UInt32 TimeValue;
        [XmlAttribute]
        public UInt32 Const;
        [XmlAttribute]
        public UInt32 Info;
        [XmlAttribute]
        public UInt32 Info2;
    }

    public class ErrorDump
    {
        public void Add(object e)
        {
            // Compares exact runtime types, so objects of any other type, subclasses included, are
            // dropped without notice, and a null argument throws NullReferenceException.
            if (e.GetType() == typeof(ErrorDescription))
                Errors.Add(e as ErrorDescription);
            else if (e.GetType() == typeof(WarningDescription))
                Warnings.Add(e as WarningDescription);
        }

        public void SerializeToXML(System.Xml.XmlWriter writer)
        {
            XmlSerializer ser = new XmlSerializer(typeof(ErrorDump));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd declarations to the root element.
            ns.Add("", "");
            ser.Serialize(writer, this, ns);
        }

        public void SerializeToXML(String filename)
        {
            XmlSerializer ser = new XmlSerializer(typeof(ErrorDump));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            // StreamWriter creates or overwrites the file, and the using block closes it even when
            // Serialize throws.
            using (System.IO.TextWriter writer = new System.IO.StreamWriter(filename))
            {
                ser.Serialize(writer, this, ns);
            }
        }

        /// <summary>
        /// Returns null when the dump cannot be read or does not fit, so a failure is not taken
        /// for a dump without entries.
        /// </summary>
        public static ErrorDump DeserializeFromXML(System.Xml.XmlReader reader)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(ErrorDump));
                return ser.Deserialize(reader) as ErrorDump;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns null when the dump cannot be read or does not fit, so a failure is not taken
        /// for a dump without entries.
        /// </summary>
        public static ErrorDump DeserializeFromXML(String filename)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(ErrorDump));
                using (System.IO.TextReader reader = new System.IO.StreamReader(filename))
                {
                    return ser.Deserialize(reader) as ErrorDump;
                }
            }
            catch (Exception)
            {
                return null;

            }
        }

        #region Members
        /// <summary>
        /// XmlSerializer writes these public fields. Initializing them lets Add work on a new dump
        /// and makes an empty dump serialize with no entries.
        /// </summary>
        public List<ErrorDescription> Errors = new List<ErrorDescription>();
        public List<WarningDescription> Warnings = new List<WarningDescription>();
        #endregion
    }
}
