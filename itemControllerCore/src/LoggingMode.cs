namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// Logging mode flags.
	/// </summary>
	[Flags]
	public enum LoggingMode
	{
		/// <summary>
		/// Disables debug mode.
		/// </summary>
		None = 0,

		/// <summary>
		/// Logs all messages (and possibly more).
		/// </summary>
		Debug = 1,

		/// <summary>
		/// Logs info messages.
		/// </summary>
		Info = 2,

		/// <summary>
		/// Logs succesful transfers and events.
		/// </summary>
		Success = 4,
		
		/// <summary>
		/// Faults and failures are logged with this level.
		/// </summary>
		Warn = 8
	}
}
