/*
 * Describes a controller connection as an XML-serializable record written under the element name
 * Info. All strings default to empty and the axis type to Unknown, so missing XML elements
 * deserialize to these values.
 */
using System.Xml.Serialization;

namespace item.ControllerCore
{
	[XmlType(TypeName = "Info")]
	public class ConnectionInfo
	{
		/// <summary>
		/// Active and Serial are not written to or read from XML, so after deserialization they
		/// always hold their defaults.
		/// </summary>
		[XmlIgnore]
		public bool Active { get; set; } = false;
		public string Name { get; set; } = "";
		public AxisType AxisType { get; set; } = AxisType.Unknown;
		public string URL { get; set; } = "";
		public string Model { get; set; } = "";
		public string Series { get; set; } = "";
		public string FSMType { get; set; } = "";
		public string TechModuleType { get; set; } = "";
		[XmlIgnore]
		public string Serial { get; set; } = "";
		public string VendorID { get; set; } = "";
		public string LastConnection { get; set; } = "";
		public string MotorName { get; set; } = "";
		public string LinearUnitName { get; set; } = "";
		public string GearboxName { get; set; } = "";
		public string LimitSwitchName { get; set; } = "";
		public string ControllerName { get; set; } = "";

	}
}
