namespace item.ControllerCore
{
	/// <summary>
	/// Adressing the internal module slots of the iMS-iR controller unit.
	/// </summary>
	public enum ModuleSlot
	{
		/// <summary>
		/// Slot numbers start at 0, and the safety module slot follows the two option slots.
		/// </summary>
		Module1 = 0,
		Module2 = 1,
		FSM = 2
	}
}
