namespace item.ControllerCore
{
    /// <summary>
    /// Telegram structure used for debug transmissions
    /// </summary>
    public class TelegramPackage
    {
        /// <summary>
        /// Both telegrams start null, so either side may be missing.
        /// </summary>
        public TelegramStructure TelegramFromSPS = null;
        public TelegramStructure TelegramFromController = null;
    }
}
