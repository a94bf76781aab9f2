/*
 * Numbers every outcome a ControllerCore operation can report, from 0 to 68 without gaps, in rough
 * groups: connection and enable state, IMD/IMS and MIN/MAX file handling, write and read failures,
 * exceptions, then mixed completion and progress codes. The type has no Flags attribute, and
 * OR-ing values yields other codes: NotConnected (1) | NoPowerOrNotEnabled (2) gives 3, which is
 * ControllerErrorsPresent.
 */
namespace item.ControllerCore
{
    /**
    * @enum LogErrorCodes
    * These values can be returned from most ControllerCore methods
    * to indicate a successful operation or to show why an operation failed.
    *
    *
    * The location of the first letter in the variable-name indicates if it is a read or write operation.
    *
    * E.g.:
    * IMD_IMS_Write_UnableToWrite
    * NoWrite_ConnectionFailed or NoRead_ConnectionFailed
    */
    public enum LogErrorCodes
    {
        /// <summary>
        /// Zero, so a LogErrorCodes variable left at its default value reads as OK.
        /// </summary>
        OK = 0,
        NotConnected = 1,
        NoPowerOrNotEnabled = 2,
        ControllerErrorsPresent = 3,
        NoReferencePosition = 4,
        ControllerNotEnabled = 5,

        IMD_IMS_Write_UnableToWrite = 6,
        IMD_IMS_Write_UnsupportedVersion = 7,
        IMD_IMS_Read_UnsupportedVersion = 8,
        IMD_IMS_Read_BadFormat = 9,
        IMD_IMS_Read_VersionNotDetected = 10,

        MIN_MAX_Write_UnableToWrite = 11,
        MIN_MAX_Read_BadFormat = 12,
        ProductData_Read_BadFormat = 13,

        NoWrite_NoPermission = 14,
        NoWrite_ObjectNotWritable = 15,
        NoWrite_ObjectNotFound = 16,
        NoWrite_ConnectionFailed = 17,
        NoWrite_ErrorReturned = 18,
        NoWrite_UnknownError = 19,

        /// <summary>
        /// The read group is ordered unlike the write group, so no fixed offset maps one to the
        /// other: ConnectionFailed goes from 17 to 20, but ObjectNotFound goes from 16 to 24.
        /// </summary>
        NoRead_ConnectionFailed = 20,
        NoRead_ErrorReturned = 21,
        NoRead_UnknownError = 22,
        NoRead_ObjectNotReadable = 23,
        NoRead_ObjectNotFound = 24,

        SDOWriteException = 25,
        KOWriteException = 26,
        SDOReadException = 27,
        KOReadException = 28,

        InvalidHexConversion = 29,

        MovementAbortedForException = 30,
        MovementAbortedForError = 31,

        ConfigWriteFail = 32,
        ConfigReadFail = 33,
        SaveParamsCompleted = 34,
        SaveParamsFailed = 35,
        DeviceResetCompleted = 36,
        LoadFromSDCompleted = 37,
        SaveToSDCompleted = 38,
        DeviceToFactorySettingsCompleted = 39,
        ConnectionAttempt = 40,
        ConnectionAttemptFailed = 41,
        ConnectionLastTryFailed = 42,
        MinMaxReadCompleted = 43,
        MinMaxReadFailure = 44,
        ReadCompleted = 45,
        WriteCompleted = 46,
        MovementCommand = 47,
        ControllerCommand = 48,
        EncoderCommand = 49,
        NoEncoderCommandIgnored = 50,
        TelegramReadException = 51,
        TelegramNoSerialDevice = 52,
        /// <summary>
        /// From here topics interleave; Messfahrt codes sit at 53, 54 and 64 to 66, so find codes
        /// by name rather than by numeric range.
        /// </summary>
        MessfahrtTimeout = 53,
        MessfahrtAlreadyStarted = 54,
        MotorParameters_WriteFailed = 55,
        MotorParameters_MotorNotFound = 56,
        CommandTimeout = 57,
        CommandFailed = 58,
        ArithmeticOverflow = 59,
        TotalFeedConstantInvalidatedPositions = 60,
        NoWrite_BackupNoValidSerial = 61,
        MovementFailed_WrongMode = 62,
        NoReadAll_Datachanged = 63,
        MessfahrtFailed_UnableToEnableController = 64,
        MessfahrtFailed = 65,
        MessfahrtAbortedForException = 66,
        ConnectingToDevice = 67,
        /// <summary>
        /// Highest value; new codes appended after it leave all existing numbers unchanged.
        /// </summary>
        Connection_TriedTooManyTimes = 68,
    };
}
