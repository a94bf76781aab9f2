/*
 * Two SD card commands with explicit values: save is 1 and load is 2.
 */
namespace item.ControllerCore
{
	public enum SDCardCommand
	{
		SAVE_TO_SD = 1,
		LOAD_FROM_SD = 2
	}
}
