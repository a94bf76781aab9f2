namespace item.ControllerCore
{
	/// <summary>
	/// Homing methods; the value is the controller method number written to REFERENZMETHODE.
	/// Negative numbers are the variants without a limit switch.
	/// </summary>
	public enum ReferenceMethod
	{
		EndSwitchPos = 18,
		EndSwitchZeroPulsePos = 2,
		LimitStopPos = -18,
		LimitStopZeroPulsePos = -2,
		RefSwitchPos = 23,
		RefSwitchZeroPulsePos = 7
	}
}
