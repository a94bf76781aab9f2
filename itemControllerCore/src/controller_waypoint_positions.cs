namespace item.ControllerCore
{
	/// <summary>
	/// Position slots that the core uses itself, after the 256 user slots; 256..260 and 264 hold the
	/// jog speeds.
	/// </summary>
	public enum controller_waypoint_positions
	{
		virtual_position_0 = 261
	}
}
