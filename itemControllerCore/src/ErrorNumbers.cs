namespace item.ControllerCore
{
	/// <summary>
	/// Controller error numbers; the value is the number in the name.
	/// </summary>
	public enum ErrorNumbers
	{
		E002_MainSpeedControl = 2,
		E003_MainPositionControl = 3,
		E004_Commutation = 4,
		E008_UzkOver = 8,
		E011_UzkLow = 11,
		E012_UzkLow = 12,
		E017_MotorOrHeatSinkTemperatureHigh = 17,
		E018_BallastCircuitOverload = 18,
		E031_InputFrequencyHigh = 31,
		E040_HeatSinkTemperatureHigh = 40,
		E043_EK_Watchdog = 43
	}
}
