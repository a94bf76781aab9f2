using System;

namespace item.Logger
{
    /// <summary>
    /// Data carried by one log message.
    /// </summary>
    public class LogMessageEventArgs
    {
        public int ErrorCode;
        /// <summary>
        /// Timestamp is set to UTC when the instance is created, not when the message is handled.
        /// </summary>
        public LogType EventType;

        /// <summary>
        /// The message to log
        /// </summary>
        public string Message;

        /// <summary>
        /// Gets the exception that triggered the event args
        /// </summary>
        public Exception Exception;

        /// <summary>
        /// Gets whether the message should be reported to the user interface
        /// </summary>
        public bool ReportToUser;

        /// <summary>
        /// Gets the time that the event occurred
        /// </summary>
        public DateTime Timestamp = DateTime.UtcNow;
    }
}
