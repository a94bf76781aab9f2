namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// Status and access flags of a ComObject. None and NONE are the same empty value.
	/// </summary>
	[Flags]
	public enum ComStatusFlags
	{
		None = 0,
		NONE = 0,
		READ = 1 << 0,
		WRITE = 1 << 1,
		READONLY = 1 << 2,
		WRITEONLY = 1 << 3,
		NOREAD = 1 << 4,
		NOWRITE = 1 << 5,
		NOTREADABLE = 1 << 6,
		IDX = 1 << 7,
		DP = 1 << 8,
		ISARRAY = 1 << 9,
		ALIAS = 1 << 10,
		NOTSAVEDTOIMS = 1 << 11,
		NOBACKUP = 1 << 12,
		CONTROLLERALLOWED = 1 << 13,
		OBSERVERALLOWED = 1 << 14,
		VOLATILE = 1 << 15,
		VALID = 1 << 16,
		HASVALUE = 1 << 17,
		CHANGED = 1 << 18,
		UNITCHANGED = 1 << 19,
		PARAMCHANGED = 1 << 20,
		RWUNIQUEUPDATED = 1 << 21,
		RESTORE = 1 << 22,
		MINMAXVALID = 1 << 23,
		MINNOTREADABLE = 1 << 24,
		MAXNOTREADABLE = 1 << 25,
		DATASIZEBYTE = 1 << 26,
		DATASIZEWORD = 1 << 27,
		/// <summary>
		/// The data type bits.
		/// </summary>
		DATATYPEMASK = DATASIZEBYTE | DATASIZEWORD
	}
}
