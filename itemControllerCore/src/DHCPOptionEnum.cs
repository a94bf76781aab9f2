/*
 * Names twelve DHCP option codes; each value is the code byte that tags an option in the options
 * field.
 */
namespace item.ControllerCore
{
	/// <summary>
	/// DHCP option codes (RFC 2132).
	/// </summary>
	public enum DHCPOptionEnum
	{
		SubnetMask = 1,
		Router = 3,
		DomainNameServer = 6,
		LogServer = 7,
		DomainName = 15,
		NetBIOSoverTCPIPNameServer = 44,
		IPAddressLeaseTime = 51,
		DHCPMessageType = 53,
		ServerIdentifier = 54,
		ParameterRequestList = 55,
		RenewalTimeValue_T1 = 58,
		RebindingTimeValue_T2 = 59
	}
}
