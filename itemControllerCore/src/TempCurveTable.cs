/*
 * A dictionary of temperature-sensor curve points, keyed by point index, that XmlSerializer reads
 * and writes through custom IXmlSerializable code. WriteXml emits one CurvePoint element per entry
 * with Index, Resistance and Temperature attributes. ReadXml consumes the matching elements and
 * the closing tag so the enclosing serializer resumes at the right spot.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace item.ControllerCore {
    [XmlRoot("TempCurves")]
    public class TempCurveTable : Dictionary<int, TempSensorData.TempCurvePoint>, IXmlSerializable {

        public void WriteXml(XmlWriter writer) {
            foreach (KeyValuePair<int, TempSensorData.TempCurvePoint> pair in this) {
                writer.WriteStartElement("CurvePoint");
                writer.WriteAttributeString("Index", pair.Key.ToString());
                writer.WriteAttributeString("Resistance", pair.Value.CurveResistance.ToString());
                writer.WriteAttributeString("Temperature", pair.Value.CurveTemperature.ToString());
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reading an empty element only steps past it and leaves the table unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            var wasEmptyElement = reader.IsEmptyElement;
            reader.Read();
            if (wasEmptyElement) return;

            while (reader.NodeType != XmlNodeType.EndElement) {
                if (reader.HasAttributes) {
                    // Attributes are parsed as Int32, so each must hold an integer. A duplicate
                    // Index makes Add throw.
                    Int32 Index = Int32.Parse(reader.GetAttribute("Index"));
                    int Resistance = Int32.Parse(reader.GetAttribute("Resistance"));
                    int Temperature = Int32.Parse(reader.GetAttribute("Temperature"));
                    Add(Index, new TempSensorData.TempCurvePoint() { CurveResistance = Resistance, CurveTemperature = Temperature });
                    reader.Read();
                    // MoveToContent skips whitespace between CurvePoint elements.
                    reader.MoveToContent();
                }
            }

            // Consumes the table's end tag; without it the outer XmlSerializer would read from the
            // wrong position.
            reader.ReadEndElement();
        }

        public XmlSchema GetSchema() {
            return null;
        }
    }
}
