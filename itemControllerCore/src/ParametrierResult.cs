/*
 * Four result codes valued 0 to 3; connection failure is 0 and success is 1.
 */
namespace item.ControllerCore
{
	public enum ParametrierResult
	{
		PARAMETRIER_CONNECTION_FAILED = 0,
		PARAMETRIER_OK = 1,
		PARAMETRIER_ERROR = 2,
		PARAMETRIER_UNKNOWN_ERROR = 3
	}
}
