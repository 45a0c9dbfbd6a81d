/*
 * Configures NLog with a console target and a daily-archived file target, and hands out loggers
 * named after the calling type.
 */
using System;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace Installer.Services
{
    static class LoggerService
    {
        /// <summary>
        /// Built by plain concatenation, so the configured base path must end with a directory
        /// separator.
        /// </summary>
        public static readonly String LOG_FILE_PATH = ConfiguracaoService.CaminhoPadrao() + @"logs\installer.log";

        public static void Init()
        {
            LoggingConfiguration config = new LoggingConfiguration();
            SimpleLayout layout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss} | ${level:uppercase=true} | ${logger} | ${message:withexception=true}";
            // The file rolls over daily and at most 20 archived files are kept.
            FileTarget fileTarget = new FileTarget("logfile")
            {
                FileName = LOG_FILE_PATH,
                MaxArchiveFiles = 20,
                ArchiveEvery = FileArchivePeriod.Day,
                Layout = layout
            };

            ConsoleTarget consoleTarget = new ConsoleTarget("logconsole");
            consoleTarget.Layout = layout;

            // The console gets Debug and above while the file gets only Info and above, so debug
            // messages never reach the log file.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, consoleTarget, "*");
            config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget, "*");

            LogManager.Configuration = config;
        }

        public static ILogger GetLogger<T>()
        {
            return LogManager.GetLogger(typeof(T).Name);
        }

        /// <summary>
        /// The caller value is ignored; only its compile-time type names the logger.
        /// </summary>
        public static ILogger GetLogger<T>(T caller)
        {
            return GetLogger<T>();
        }
    }
}
