namespace item.ControllerCore
{
	/// <summary>
	/// Technology module read from TYPTECHMODUL1/2; -1 when none could be read.
	/// </summary>
	public enum TechModuleType
	{
		Unknown = -1,
		None = 0
	}
}
