/*
 * Configures NLog to write one size-capped log file per product and hands out loggers named after
 * the calling class. SetupLogger must run before logging so the file target exists, and Shutdown
 * flushes and closes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Brimeto.AuthAPI
{
    public class NORRALINLoggerManager
    {
        public static NORRALINLoggerManager Instance { get; } = new NORRALINLoggerManager();

        /// <summary>
        /// The folder holding the current product's log files.
        /// </summary>
        public static string LogFolder { get; private set; }

        public static void SetupLogger(string product)
        {
            // Each product gets its own subfolder under the user's roaming application data.
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimeto", "Logs", product);
            var config = new LoggingConfiguration();
            // Above 5 MB the file is archived, and at most three archives are kept.
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(LogFolder, product + ".log"),
                ArchiveAboveSize = 5 * 1024 * 1024,
                MaxArchiveFiles = 3,
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}"
            };
            // Debug and every higher level reach the file, so Trace is dropped.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, file);
            // Assigning replaces any earlier configuration, so a second call moves all logging to
            // the new product's file.
            LogManager.Configuration = config;
        }

        public void Shutdown()
        {
            LogManager.Shutdown();
        }

        /// <summary>
        /// The logger of the first calling class outside this one and the framework (so it also
        /// works as a Lazy factory).
        /// </summary>
        public static Logger ClassLogger()
        {
            var type = new StackTrace().GetFrames().Select(f => f.GetMethod()?.DeclaringType)
                .FirstOrDefault(t => t != null && t != typeof(NORRALINLoggerManager) && t.Assembly != typeof(object).Assembly);
            // With no matching frame the logger takes this class's name.
            return LogManager.GetLogger(type?.FullName ?? nameof(NORRALINLoggerManager));
        }
    }
}
