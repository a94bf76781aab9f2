/*
 * Snapshots one ComObject with its array positions into a record that XmlSerializer writes as
 * attributes of a ComObjectArray element.
 */
using System.Xml.Serialization;

namespace item.ControllerCore
{
    [XmlType(TypeName = "ComObjectArray")]
    public class ComObjectArrayInfo
    {
        [XmlAttribute] public int IndexID;
        [XmlAttribute] public int ID;
        [XmlAttribute] public string Name;
        [XmlAttribute] public int Index;
        [XmlAttribute] public string Value;

        /// <summary>
        /// Data must be non-null, since its ID is read without a check.
        /// </summary>
        internal static ComObjectArrayInfo CreateFromComObject(int _IndexID, int _Index, ComObject Data)
        {
            ComObjectArrayInfo info = new ComObjectArrayInfo
            {
                ID = (int)Data.ID,
                Name = Data.ID.ToString(),
                Value = Data.GetValue<string>(-1),
                Index = _Index,
                IndexID = _IndexID,
            };

            return info;
        }
    }
}
