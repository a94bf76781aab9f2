namespace item.ControllerCore
{
	/// <summary>
	/// Error value to <see cref="IControllerCore.IdentMOKStatus"/>.
	/// </summary>
	public enum IdentMOKError
	{
		/// <summary>
		/// No error.
		/// </summary>
		NoError = 0,
		/// <summary>
		/// User interrupted measurement process.
		/// </summary>
		UserCanceled = 0x100,
		/// <summary>
		/// A general error occurred during some identification or optimisation step.
		/// </summary>
		ServoError = 0x200,
		/// <summary>
		/// Locking flag is set @ P30.02, which prevents identification.
		/// </summary>
		LockBitsSet = 0x300,
		/// <summary>
		/// Master slave is not supported by this unit.
		/// </summary>
		MasterSlaveNotSupported = 0x400,
		/// <summary>
		/// Dual encoder is not supported by this unit.
		/// </summary>
		DualEncoderNotSupported = 0x500,
		/// <summary>
		/// Values go up in steps of 0x100, so the low byte stays free and the error can sit beside
		/// the status bits.
		/// </summary>
		Reserved = 0x600,
		/// <summary>
		/// Reserved MOTID_I err
		/// </summary>
		MOTID_IError = 0x700,
		/// <summary>
		/// 0x800 to 0xA00 are failures during the MOTID measurement run.
		/// </summary>
		PowerNotEnabled = 0x800,
		AxisMoveTimeout = 0x900,
		/// <summary>
		/// Reserved MOTID_W err
		/// </summary>
		MOTID_WError = 0xa00,
		/// <summary>
		/// Drive-behaviour failures seen during identification.
		/// </summary>
		SuddenDrop = 0xB00,
		WrongMoveDirection = 0xc00,
		AxisBlockedBoth = 0xd00,
		AxisBlockedPos = 0xe00,
		AxisBlockedNeg = 0xf00,
		InternalSequenceError = 0x1000,
		NoServoStandstill = 0x1100,
		NoDriveControl = 0x1200,
		/// <summary>
		/// The Dirac group gives each failure for the positive and the negative direction
		/// separately.
		/// </summary>
		DiracNoData = 0x1300,
		DiracCorruptPos = 0x1400,
		DiracCorruptNeg = 0x1500,
		DiracAreaTooBigPos = 0x1600,
		DiracAreaTooBigNeg = 0x1700,
		DiracDriveUnstablePos = 0x1800,
		DiracDriveUnstableNeg = 0x1900,
		/// <summary>
		/// Optimiser failures, starting at 0x2000.
		/// </summary>
		NoBetterParaFound = 0x2000,
		NoIntersection = 0x2100,
		TooManyIntersections = 0x2200,
		OvershootTooBig = 0x2300,
		RPMTooHigh = 0x2400,
		RiseTimeTooSmall = 0x2500,
		RiseTimeTooBig = 0x2600,
		SettlingTimeTooBig = 0x2700,
		GainTooManyRetries = 0x2800,
		TimeTooManyRetries = 0x2900,
		NoAxisFound = 0x2A00,
		/// <summary>
		/// A supply or enable was lost during the run.
		/// </summary>
		UZKWasUnloaded = 0x3000,
		PowerWasDisabled = 0x3100,
		ControlWasDisabled = 0x3200,
		/// <summary>
		/// failure before run state reached
		/// </summary>
		InitUZKNotLoaded = 0x4000,
		/// <summary>
		/// blocking of DIN4 required by FSM not set
		/// </summary>
		InitDin4NotSet = 0x4100,
		/// <summary>
		/// blocking of DIN5 required by FSM not set
		/// </summary>
		InitDin5NotSet = 0x4200,
	};
}
