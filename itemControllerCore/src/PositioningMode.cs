namespace item.ControllerCore
{
	/// <summary>
	/// How a position is linked into the position list. The Pos* modes set bits 0-1, the WP* modes bits
	/// 2-4 of the position controlword; NoChange writes the controlword as given.
	/// </summary>
	public enum PositioningMode
	{
		NoChange,
		PosAppend,
		PosReplace,
		PosIgnore,
		WPAppendAfterSet,
		WPIgnore,
		WPReplace,
		WPAppendAfterWP,
		WPEndAfterSet
	}
}
