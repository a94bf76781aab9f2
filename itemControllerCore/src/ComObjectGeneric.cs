using item.Translation;
using System;
using System.Xml.Serialization;

namespace item.ControllerCore
{
    [XmlType(TypeName = "Register")]
    public class ComObjectGeneric //used for ComObject Import / Export
    {
        [XmlAttribute]
        public string Name; //e.g. 0001
        [XmlAttribute]
        public int RegisterType; //bitfield variable, 0, 1 or 2 at the moment. 0 standard parameter, 1 digital input/output, 2 analog input/output
        [XmlAttribute]
        public short Index; //e.g. 4000
        [XmlAttribute]
        public byte SubIndex; //e.g. 00
        [XmlAttribute]
        public byte DataSize; //e.g. 08
        [XmlAttribute]
        public int Value;
    }
}
