namespace item.ControllerCore
{
	/// <summary>
	/// DHCP message types (option 53, RFC 2132); DHCPNONE when the option is missing.
	/// </summary>
	public enum DHCPMessageType : byte
	{
		DHCPNONE = 0,
		DHCPDISCOVER = 1,
		DHCPOFFER = 2,
		DHCPREQUEST = 3,
		DHCPDECLINE = 4,
		DHCPACK = 5,
		DHCPNAK = 6,
		DHCPRELEASE = 7,
		DHCPINFORM = 8
	}
}
