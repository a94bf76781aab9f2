namespace item.ControllerCore
{
	/// <summary>
	/// Position slots that the core uses itself, after the 256 user slots.
	/// </summary>
	public enum controller_waypoint_positions
	{
		virtual_position_0 = 256
	}
}
