namespace item.ControllerCore
{
	/// <summary>
	/// Receive0..3 are the receive telegram pointers 0..3, Send0..3 the send telegram pointers 0..3.
	/// </summary>
	public enum ProfiBusTelegramType
	{
		Receive0 = 0,
		Receive1 = 1,
		Receive2 = 2,
		Receive3 = 3,
		Send0 = 4,
		Send1 = 5,
		Send2 = 6,
		Send3 = 7,
		Unknown = -1
	}
}
