using System;

namespace item.ControllerCore
{
    /// <summary>
    /// Telegram data type used for debug transmissions
    /// </summary>
    public class TelegramDataSlot
    {
        /// <summary>
        /// Value is boxed; DataType records the type it is meant to be read as.
        /// </summary>
        public ProfiBusDataSlot Slot;
        public ProfiBusPNU PNU;
        public int SubIndex;
        public Type DataType;
        public UInt32 Offset;
        public UInt32 Length;
        public string Name;
        public object Value;
    }
}
