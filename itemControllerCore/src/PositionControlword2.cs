namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// The second 32-bit controlword stored with each position.
	/// </summary>
	[Flags]
	public enum PositionControlword2
	{
		/// <summary>
		/// Bit00
		/// </summary>
		SetTorqueFlagWarn = 1,
		/// <summary>
		/// Bit01
		/// </summary>
		AbortTorqueLimited = 1 << 1,
		/// <summary>
		/// Bit02
		/// </summary>
		AbortLatchTorqueLimited = 1 << 2
	}
}
