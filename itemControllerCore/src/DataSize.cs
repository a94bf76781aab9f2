/*
 * Data widths whose values are their byte counts: 1, 2 and 4.
 */
namespace item.ControllerCore
{
	public enum DataSize
	{
		Byte = 1,
		Word = 2,
		DWord = 4
	}
}
