using System.Collections.Generic;

namespace item.ControllerCore
{
    /// <summary>
    /// Telegram Structure used for debug transmissions
    /// </summary>
    public class TelegramStructure
    {
        /// <summary>
        /// Type starts as Unknown, Structure starts empty and DataString starts as an empty string
        /// rather than null.
        /// </summary>
        public ProfiBusTelegramType TelegramType = ProfiBusTelegramType.Unknown;
        public Dictionary<ProfiBusDataSlot, TelegramDataSlot> Structure = new Dictionary<ProfiBusDataSlot, TelegramDataSlot>();
        public string DataString = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public TelegramStructure()
        {
        }
    }
}
