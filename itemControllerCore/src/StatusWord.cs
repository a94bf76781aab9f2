namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// Bits of the controller status word (STATUSWORD).
	/// </summary>
	[Flags]
	public enum StatusWord : uint
	{
		Betriebsbereit = 1 << 0,
		EndstufeAktiv = 1 << 1,
		Reglerfreigabe = 1 << 2,
		/// <summary>
		/// An error waits for its acknowledge.
		/// </summary>
		Reset = 1 << 11,
		/// <summary>
		/// Reversing is running.
		/// </summary>
		ResetAktiv = 1 << 13,
		IstPositionErreicht = 1 << 16,
		ReferenceFahrtAktiv = 1 << 17,
		PositionReference = 1 << 18,
		ReferenceIsValid = 1 << 18
	}
}
