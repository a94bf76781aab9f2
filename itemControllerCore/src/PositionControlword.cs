namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// This is a 32-bit bit mask stored with each position; bit 13 alone is the factory default set
	/// by ResetPosition.
	/// </summary>
	[Flags]
	public enum PositionControlword
	{
		/// <summary>
		/// Bit00
		/// </summary>
		StartPositioningMode1 = 1,
		/// <summary>
		/// Bit01
		/// </summary>
		StartPositioningMode2 = 1 << 1,
		/// <summary>
		/// Bit02
		/// </summary>
		StartWPPositioningMode1 = 1 << 2,
		/// <summary>
		/// Bit03
		/// </summary>
		StartWPPositioningMode2 = 1 << 3,
		/// <summary>
		/// Bit04
		/// </summary>
		StartWPPositioningMode3 = 1 << 4,
		/// <summary>
		/// Bit05
		/// </summary>
		CantStopAfterSet = 1 << 5,
		/// <summary>
		/// Bit06
		/// </summary>
		PositioningType1 = 1 << 6,
		/// <summary>
		/// Bit07
		/// </summary>
		PositioningType2 = 1 << 7,
		/// <summary>
		/// Bit08
		/// </summary>
		TurnDirection1 = 1 << 8,
		/// <summary>
		/// Bit09
		/// </summary>
		TurnDirection2 = 1 << 9,
		/// <summary>
		/// Bit10
		/// </summary>
		SynchronizationFlyingSawOn = 1 << 10,
		/// <summary>
		/// Bit11
		/// </summary>
		AutoStopOn = 1 << 11,
		/// <summary>
		/// Bit12
		/// </summary>
		TargetSWEndswitch = 1 << 12,
		/// <summary>
		/// Bit13
		/// </summary>
		ReservedProfileSpeed = 1 << 13,
		/// <summary>
		/// Bit14
		/// </summary>
		IsBackwardMovementForbidden = 1 << 14,
		/// <summary>
		/// Bit15
		/// </summary>
		IsEndSwitchIgnored = 1 << 15,
		/// <summary>
		/// Bit16
		/// </summary>
		TargetPositionFIFO = 1 << 16,
		/// <summary>
		/// Bit17
		/// </summary>
		TargetPositionAIN0 = 1 << 17,
		/// <summary>
		/// Bit18
		/// </summary>
		TargetPositionReserved1 = 1 << 18,
		/// <summary>
		/// Bit19
		/// </summary>
		TargetPositionReserved2 = 1 << 19,
		/// <summary>
		/// Bit20
		/// </summary>
		Reserved1 = 1 << 20,
		/// <summary>
		/// Bit21
		/// </summary>
		Reserved2 = 1 << 21,
		/// <summary>
		/// Bit22
		/// </summary>
		Reserved3 = 1 << 22,
		/// <summary>
		/// Bit23
		/// </summary>
		CalculateJerkfreeOnStart = 1 << 23,
		/// <summary>
		/// Bit24
		/// </summary>
		IsStartingContinuously = 1 << 24,
		/// <summary>
		/// Bits 25 and 26 are the only named bits above bit 24.
		/// </summary>
		ClampToLimitSwitches = 1 << 25,
		DisablePositioningErrorCheck = 1 << 26,
		Reserved4 = 1 << 27,
		Reserved5 = 1 << 28,
		Reserved6 = 1 << 29,
		Reserved7 = 1 << 30,
		/// <summary>
		/// 1 &lt;&lt; 31 is the int sign bit, so this member is negative.
		/// </summary>
		Reserved8 = 1 << 31
	}
}
