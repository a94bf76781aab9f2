/*
 * Four connection states valued 0 to 3; OFFLINE is the default value.
 */
namespace item.ControllerCore
{
	public enum ComStatus
	{
		OFFLINE,
		TRYCONNECTION,
		CONNECTED,
		DISCONNECTED
	}
}
