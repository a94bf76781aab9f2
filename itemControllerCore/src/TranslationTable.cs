/*
 * A language-to-text dictionary that XmlSerializer reads and writes as a list of Translation
 * elements, each with Language and Localized attributes. ReadXml mirrors WriteXml and consumes the
 * closing tag so the outer serializer can continue.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace item.ControllerCore {
    [XmlRoot("Translations")]
    public class TranslationTable : Dictionary<String, String>, IXmlSerializable {

        public void WriteXml(XmlWriter writer) {
            foreach (String key in this.Keys) {
                writer.WriteStartElement("Translation");
                writer.WriteAttributeString("Language", key);
                writer.WriteAttributeString("Localized", this[key]);
                writer.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader) {
            var wasEmptyElement = reader.IsEmptyElement;
            reader.Read();
            if (wasEmptyElement) return;

            while (reader.NodeType != XmlNodeType.EndElement) {
                if (reader.HasAttributes) {
                    // A missing Language attribute yields a null key, and Add throws for it or for
                    // a repeated language.
                    String Language = reader.GetAttribute("Language");
                    String Localized = reader.GetAttribute("Localized");
                    Add(Language, Localized);
                    reader.Read();
                    reader.MoveToContent();
                }
            }

            // Reads past the end tag so the enclosing element continues correctly.
            reader.ReadEndElement();
        }

        public XmlSchema GetSchema() {
            return null;
        }
    }
}
