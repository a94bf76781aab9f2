using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace LogLib
{
    /// <summary>
    /// Logging facade of the core, written through log4net. The appenders come from a file
    /// log4net.config beside the program; without it log4net keeps its default (no output).
    /// </summary>
    public static class Log
    {
        private static ILog Logger = LogManager.GetLogger(typeof(Log));

        public static void Initialize()
        {
            var ConfigFile = new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config"));
            if (ConfigFile.Exists) XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), ConfigFile);
        }

        public static void Debug(string Message, Exception ex = null) => Logger.Debug(Message, ex);
        public static void Info(string Message, Exception ex = null) => Logger.Info(Message, ex);
        public static void Warn(string Message, Exception ex = null) => Logger.Warn(Message, ex);
        public static void Error(string Message, Exception ex = null) => Logger.Error(Message, ex);
        public static void Fatal(string Message, Exception ex = null) => Logger.Fatal(Message, ex);
    }
}
