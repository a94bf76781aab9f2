namespace item.ControllerCore
{
	using System;

	/// <summary>
	/// Possible values received from <see cref="ComObjectType.ENCODERSTATUS"/>.
	/// A status read from <see cref="ComObjectType.ENCODERSTATUS"/> always contains at least bit <see cref="EncoderStatus.VALID"/>
	/// combined with bit <see cref="EncoderStatus.NO_PARAMETERS_FOUND"/>.
	/// </summary>
	/// <remarks>
	/// If a warning and/or an error occured, status might look like this in binary: <br />
	/// 0000 0000 0000 0001 XXXX XXXX XXXX XXXX <br />
	/// If no warnings/errors are present and the encoder is fine: <br />
	/// 0000 0000 0000 0000 XXXX XXXX XXXX XXX1 <br />
	/// Only the first 16bits are device specific.
	/// </remarks>
	[Flags]
	public enum EncoderStatus
	{
		/// <summary>
		/// No error or warning present <see cref="EncoderStatus"/> = <c>1</c> (all other bits are clear)
		/// </summary>
		VALID = 1 << 0,
		/// <summary>
		/// Bits 1 to 15 are device specific and carry no shared meaning; they are named by position
		/// only so every bit of the word has a member.
		/// </summary>
		Bit1 = 1 << 1,
		Bit2 = 1 << 2,
		Bit3 = 1 << 3,
		Bit4 = 1 << 4,
		Bit5 = 1 << 5,
		Bit6 = 1 << 6,
		Bit7 = 1 << 7,
		Bit8 = 1 << 8,
		Bit9 = 1 << 9,
		Bit10 = 1 << 10,
		Bit11 = 1 << 11,
		Bit12 = 1 << 12,
		Bit13 = 1 << 13,
		Bit14 = 1 << 14,
		Bit15 = 1 << 15,				// Bit <= 15 device specific
		/// <summary>
		/// Bits 16 and up are the shared error and warning flags. A value with bit 16 or 17 set
		/// means the encoder reports a fault beyond VALID.
		/// </summary>
		SOME_ERROR = 1 << 16,			// Bit 16 Some error present
		SOME_WARNING = 1 << 17,			// Bit 17 Some warning present
		SERIAL_ERRORS = 1 << 18,		// Bit 18 No valid communication with sensor, check sensor connection
		ENCODER_NOT_SUPPORTED = 1 << 19,// Bit 19 Encoder not supported
		NOT_ALL_PARAMETERS_SAVED = 1 << 20,	// Bit 20 Not all parameters were saved in encoder
		NO_VALID_CHECKSUM = 1 << 21,	// Bit 21 Checksum error, possibly saved parameters are corrupted
		PARAMETERS_INCONSISTENT = 1 << 22,	// Bit 22 Parameter inconsistent
		EEPROM_NOT_WRITABLE = 1 << 23,	// Bit 23 EEPROM not writable check connections
		EEPROM_TOO_SMALL = 1 << 24,		// Bit 24 EEPROM too small, check EEPROM type, only 16bit address supported
		INTERNAL_ERROR = 1 << 25,		// Bit 25 Internal error
		PARAMETERS_UNKNOWN_VERSION = 1 << 26,
		RUNTIME_ENCODER_ERROR = 1 << 27,
		NO_PARAMETERS_FOUND = 1 << 28,	// Bit 28 No parameters found in EEPROM
		OLD_PARAMETERS_FOUND = 1 << 29,	// Bit 29 Old encoder parameter format found, please save it again or check the iMSxx for encoder settings
		ALIEN_PARAMETERS_FOUND = 1 << 30,// Bit 30 Parameters for foreign encoder found, please save it again or check settings for the encoder
		/// <summary>
		/// 1 &lt;&lt; 31 is the sign bit of the int backing this enum, so Bit31 is negative and a
		/// status with it set compares below zero.
		/// </summary>
		Bit31 = 1 << 31
	}
}
