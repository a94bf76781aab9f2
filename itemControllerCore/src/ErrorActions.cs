namespace item.ControllerCore
{
	/// <summary>
	/// Reactions written to ERRORACTION, using the bits of ErrorAction.
	/// </summary>
	public enum ErrorActions
	{
		acknowledge = ErrorAction.BufferEntry,
		inputInhibit = ErrorAction.DisableController,
		immediateStop = ErrorAction.StopMaximalCurrent
	}
}
