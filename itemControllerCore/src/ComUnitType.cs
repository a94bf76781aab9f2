namespace item.ControllerCore
{
	/// <summary>
	/// The unit a ComObject value is shown in; ComObject converts the raw controller value with it.
	/// </summary>
	public enum ComUnitType
	{
		NONE,
		TIME,
		SPEEDRPM,
		SPEEDMMS,
		POS,
		POSH,
		POSL,
		POSMM,
		SPEED,
		ACCEL,
		ROTORANGLE,
		ROTORANGLE1000,
		VOLT,
		GAIN,
		CURRENT,
		CURRENTEFF,
		TORQUE,
		TORQUEFEEDFORWARD,
		TORQUESCALE,
		POWER,
		RESISTANCE,
		TEMP,
		FEEDCONSTANT,
		TORQUECONSTANT,
		TORQUECHANGE,
		PERCENT,
		FACTOR,
		IPADDRESS,
		STRING
	}
}
