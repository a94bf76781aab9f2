/*
 * Builds an XML-serializable snapshot of a ComObject, with its numeric ID, the ID's text as the
 * name, and the value read through GetValue<string>(2), under the element name ComObject.
 */
using item.Translation;
using System.Xml.Serialization;

namespace item.ControllerCore
{
    [XmlType(TypeName = "ComObject")]
    public class ComObjectInfo
    {
        [XmlAttribute]
        public int ID = 0;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value;
        internal static ComObjectInfo CreateFromComObject(ComObject Data)
        {
            ComObjectInfo Entry = new ComObjectInfo()
            {
                ID = (int)Data.ID,
                Name = Data.ID.ToString(),
                Value = Data.GetValue<string>(2),
            };
            return Entry;
        }
    }
}
