namespace item.ControllerCore
{
	/// <summary>
	/// Encoder special commands.
	/// </summary>
	public enum EncoderCommand
	{
		/// <summary>
		/// Used to restart the encoder controller (on My-Series this is a full system reset).
		/// </summary>
		SHUTDOWN_SERIAL = 0,
		/// <summary>
		/// Writes the set offset to the encoder (does not affect the encoders internal position value).
		/// </summary>
		LOAD_PARAMETERS_AND_INIT_POS = 0x1,
		/// <summary>
		/// Writes to the encoders internal parameter memory, saves necessary parameters for encoder operation.
		/// </summary>
		SAVE_PARAMETERS = 0x2,
		/// <summary>
		/// Values 0x4 and 0x8 have no known meaning; the named commands are single bits, so they
		/// are never combined with each other here.
		/// </summary>
		UNKNOWN1 = 0x4,
		UNKNOWN2 = 0x8,
		/// <summary>
		/// Writes the set offset to the encoder.
		/// </summary>
		SET_POSITION_OFFSET_AND_SAVE_PARAMETERS = 0x10,
		/// <summary>
		/// 0x20 to 0x80 stay unnamed so the bit positions of the later commands keep their values.
		/// </summary>
		UNKNOWN3 = 0x20,
		UNKNOWN4 = 0x40,
		UNKNOWN5 = 0x80,
		/// <summary>
		/// Used to initiate firmware flashing over Sincos BISS protocol.
		/// </summary>
		START_DATA_TRANSFER = 0x100,
		/// <summary>
		/// Erases all of the encoders memory.
		/// </summary>
		FORMAT_RESOLVER_MEMORY = 0x200
	}
}
