namespace item.ControllerCore
{
    /// <summary>
    /// Enumerates the DevAux GPIs
    /// </summary>
    public enum AnalogIn
    {
        Ain0, Ain1, Ain2
    }

    /// <summary>
    /// Enumerates the DevAux GPOs
    /// </summary>
    public enum AnalogOut
    {
        Amon0, Amon1
    }

    /// <summary>
    /// Enumerates the Auto Parameterisation Modes
    /// </summary>
    public enum AutoParam2C8
    {
        STOP_AUTO_PARAM,
        MOTOR_ID_I,
        MOTOR_ID_W
    }

    /// <summary>
    /// Identifies coordinate systems axes
    /// </summary>
    public enum AxisType
    {
        Unknown,
        X_Axis,
        Y_Axis,
        Z_Axis,
        A_Rotation,
        B_Rotation,
        C_Rotation,
        Axis7, Axis8, Axis9, Axis10, Axis11, Axis12, Axis13, Axis14, Axis15, Axis16, Axis17, Axis18, Axis19, Axis20            
    }

    /// <summary>
    /// Controller Work Modes
    /// </summary>
    public enum BetriebsArt
    {
        /// <summary>
        /// The values are single bits (4, 8, 16).
        /// </summary>
        ControlledByTorque = 4,
        ControlledByRPM = 8,
        Positioning = 16
    }

    /// <summary>
    /// Communication type to use
    /// </summary>
    public enum ComDeviceType
    {
        NONE,
        RS232,
        UDP,
        USB,
        AUTO,
        BLE
    }   

    public enum ComError
    {
        // Error Codes
        OK = 0,
        NoWrite_ValueTooSmall = 2,
        NoWrite_ValueTooLarge = 3,
        ValueWritten_ClampedToMinValue = 4,
        ValueWritten_ClampedToMaxValue = 5,
        NoWrite_ValuesOutsideValidRange = 8,
        NoWrite_ValuesTemporaryOutsideValidRange = 9,
        /// <summary>
        /// These codes sit in the high 16 bits, apart from the write results 0 to 9.
        /// </summary>
        ComObjectHasNoMinValue = 0x20000,
        ComObjectHasNoMaxValue = 0x30000,
        ComObjectDoesNotExist = 0x40000,
        ComObjectIsReadOnly = 0x50000
    }
}
