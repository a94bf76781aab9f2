/*
 * Movement result codes numbered zero to eleven; IDLE is zero, STARTED one.
 */
namespace item.ControllerCore
{
	public enum MovementStatus
	{
		IDLE = 0,
		STARTED = 1,
		NORMALEND = 2,
		STOPPED = 3,
		ERROR = 4,
		OFFLINE = 5,
		NOREFERENCE = 6,
		NOENABLE = 7,
		NOSWITCH = 8,
		EXCEPTION = 9,
		REFERENCED = 10,
		MOTORFAULT = 11
	}
}
