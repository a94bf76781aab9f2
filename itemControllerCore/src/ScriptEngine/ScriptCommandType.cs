namespace item.ControllerCore.ScriptEngine
{
	/// <summary>
	/// The names are the upper-case script keywords.
	/// </summary>
	public enum ScriptCommandType
	{
		MOVE,
		MOVEWP,
		SETWP,
		PAUSE,
		SIGNAL,
		WAITSIGNAL,
		WAITDIN,
		GOTO,
		TAG,
		ENABLE,
		DISABLE,
		RESET,
		REF,
		SETDOUT
	}
}
