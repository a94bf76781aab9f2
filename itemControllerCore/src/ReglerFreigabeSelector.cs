namespace item.ControllerCore
{
	/// <summary>
	/// Where the controller takes its enable from.
	/// </summary>
	public enum ReglerFreigabeSelector
	{
		OnlyPC = 0,
		regler_Controlword = 1
	}
}
