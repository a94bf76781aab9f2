/*
 * Five register kinds valued 0 to 4, with None as the default 0.
 */
namespace item.ControllerCore
{
	public enum RegisterType
	{
		None,
		Controller,
		CAN,
		Profibus,
		Walk32AHB
	}
}
