/*
 * Three controller access modes valued 0 to 2; JustWatching_ReadOnly is the default value.
 */
namespace item.ControllerCore
{
	public enum ControllerCoreMode
	{
		JustWatching_ReadOnly,
		OnlyMovement_ReadWrite,
		full
	}
}
