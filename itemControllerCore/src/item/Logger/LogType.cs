/*
 * Six log levels valued 0 (Debug) to 5 (Fatal), with Success between Info and Warn.
 */
namespace item.Logger
{
    public enum LogType
    {
        Debug,
        Info,
        Success,
        Warn,
        Error,
        Fatal
    }
}
