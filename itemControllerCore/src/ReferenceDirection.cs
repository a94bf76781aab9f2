/*
 * Four direction choices valued 0 to 3; CURRENTLY_SET is the default value.
 */
namespace item.ControllerCore
{
	public enum ReferenceDirection
	{
		CURRENTLY_SET,
		POSITIVE,
		NEGATIVE,
		NO_MOVEMENT
	}
}
