/*
 * Three successor modes valued 0 to 2, with None as the default 0.
 */
namespace item.ControllerCore
{
	public enum SuccessorMode
	{
		None,
		Static,
		Dynamic
	}
}
