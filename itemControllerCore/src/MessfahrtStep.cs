/*
 * Sequential Messfahrt steps numbered from zero, None first, cleanup step last.
 */
namespace item.ControllerCore
{
	public enum MessfahrtStep
	{
		None,
		RequestedStart,

		Preparation,
		StartRefPass,
		WaitForRefCompletion,
		StartReturnToNegativeLimit,
		WaitForNegativeLimitAndCleanup
	}
}
