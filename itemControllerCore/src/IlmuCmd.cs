namespace item.ControllerCore
{
    /// <summary>
    /// Values are sent as command numbers, so the implicit ones from 1 to 5 must keep their order.
    /// </summary>
    public enum IlmuCmd
    {
        /// <summary>
        /// Needed for an internal firmware adjustment on delivery condition.
        /// </summary>
        DeviceReset = 0,

        /// <summary>
        /// Causes that the current ILSU internal parameter settings will saved permanently.
        /// This settings are loaded after each power-up.
        /// </summary>
        SaveData,

        /// <summary>
        /// Sets the Controller to factory settings.
        /// </summary>
        DeviceSetFactoryValuesAndReset,

        /// <summary>
        /// Causes that the current ILSU internal parameter settings will be sent to iMSiR.
        /// </summary>
        SendAllValuesToController,

        /// <summary>
        /// Causes that the current iMSiR internal parameter settings will be sent to ILSU.
        /// </summary>
        ReadAllValuesFromController,

        /// <summary>
        /// Causes the restoring for temporary data via bus systems and causes breaking the communication.
        /// </summary>
        RestoreTempObjectsAndDisconnect,

        /// <summary>
        /// Reset all settings in flash, including those related to the communication.
        /// </summary>
        DeviceSetFactoryValuesWithoutCommParas = 6,

        /// <summary>
        /// Switches the drive enable on or off without a reset.
        /// </summary>
        EnableController = 7,
        DisableController = 8,

        /// <summary>
        /// Same actions as ReadFromSDCard and SaveToSDCard.
        /// </summary>
        ReadFromSD = 9,
        SaveToSD = 10,
    };
}
