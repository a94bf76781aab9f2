namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// The values are single bits, so an action can be tested with a mask even though the enum has
	/// no Flags attribute.
	/// </summary>
	public enum ErrorAction
	{
		NoAction = 0,
		BufferEntry = 1,
		Warning = 4,
		DisableController = 0x10,
		StopMaximalCurrent = 0x40,
		DisablePowerStage = 0x80
	}

	/// <summary>
	/// Represents the limit switches that are installed in an <see cref="LimitSwitchData"/>.
	/// </summary>
	public enum LimitSwitchType
	{
		Closer = 0,
		Opener = 1,
		/// <summary>
		/// -1 marks a setup with no limit switch, apart from the closer and opener wiring values 0
		/// and 1.
		/// </summary>
		None = -1
	}

	/// <summary>
	/// Status-bit values for <see cref="ComObjectType.MOTID_IWPARAM_I_STATUS"/>.
	/// </summary>
	[Flags]
	public enum MOTID_I_Status
	{
		/// <summary>
		/// Only bit 0 is named; any other bits read from the status register are kept but have no
		/// member.
		/// </summary>
		Running = 1
	}

	/// <summary>
	/// Status-bit values for <see cref="ComObjectType.MOTID_IP_W_STATUS"/>.
	/// </summary>
	[Flags]
	public enum MOTID_W_Status
	{
		/// <summary>
		/// Only bit 0 is named, the same as MOTID_I_Status.
		/// </summary>
		Running = 1,
	}
}
