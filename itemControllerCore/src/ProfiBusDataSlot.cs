namespace item.ControllerCore
{
	/// <summary>
	/// The ten data slots of a telegram.
	/// </summary>
	public enum ProfiBusDataSlot
	{
		Slot0 = 0,
		Slot1 = 1,
		Slot2 = 2,
		Slot3 = 3,
		Slot4 = 4,
		Slot5 = 5,
		Slot6 = 6,
		Slot7 = 7,
		Slot8 = 8,
		Slot9 = 9
	}
}
