namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// States can overlap; IdentRunning can appear together with MOKRunning or the start-source
	/// bits, so test single bits instead of comparing for equality.
	/// </summary>
	[Flags]
    public enum IdentMOKStatus
    {
        /// <summary>
        /// Register is idle and no error occured while measurement.
        /// </summary>
        IdleNoError = 0x0,
        /// <summary>
        /// Register is idle, but some variable measures are ongoing at the moment.
        /// </summary>
        IdentRunning = 0x1,
        /// <summary>
        /// The identification process has been successfully completed.
        /// </summary>
        IdentSuccess = 0x2,
        /// <summary>
        /// Moment of inertia estimation was started with the help of a 0x11 packet.
        /// </summary>
        MOKStartedWith0x11 = 0x4,
        /// <summary>
        /// Moment of inertia estimation was started with the help of a 0x12 packet.
        /// </summary>
        MOKStartedWith0x12 = 0x8,
        /// <summary>
        /// Moment of inertia measures are running at the moment.
        /// </summary>
        MOKRunning = 0x10,
        /// <summary>
        /// Speed governor optimization is running.
        /// </summary>
        SpeedGovernorOptimizerRunning = 0x20,
    }
}
