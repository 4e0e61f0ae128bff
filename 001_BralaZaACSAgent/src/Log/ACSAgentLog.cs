/*
 * Sets up NLog with a file target in a per-day directory file and, optionally, a rich text box
 * target on the main form. Minimum levels for both come from SettingsData. The Logger property is
 * the entry point for the rest of the agent. On each access it compares today's date with the date
 * the configuration was last built. When the day has changed, it calls EnableLog again, so a new
 * file is created without a restart. EnableLog can also be called directly at startup, which sets
 * the date and suppresses the first rebuild.
 */
using BralaZa.ACSAgent.Common;
using BralaZa.ACSAgent.Data;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Windows.Forms;
using System;
using System.IO;

namespace BralaZa.ACSAgent.Log
{
    /// <summary>
    /// Журнал агента.
    /// </summary>
    public class ACSAgentLog
    {
        /// <summary>
        /// This is DateTime.MinValue until EnableLog runs, so the first Logger access builds the
        /// configuration if nothing has done so yet.
        /// </summary>
        private static DateTime FileCreatedDate { get; set; }
        private static readonly object RebuildLock = new object();

        /// <summary>
        /// Each access compares today with the date the current file was configured and rebuilds
        /// the configuration once the day changes, so logging moves to a new daily file; the lock
        /// lets one thread rebuild it, with the window target only if it is attached now.
        /// </summary>
        public static Logger Logger
        {
            get
            {
                lock (RebuildLock)
                {
                    // check date
                    if (DateTime.Now.Date > ACSAgentLog.FileCreatedDate.Date)
                    {
                        // create new log file
                        EnableLog(LogManager.Configuration == null || LogManager.Configuration.FindTargetByName("consoleLogger") != null);

                        // refreshed logger
                        // in every call, routing to the current file name
                        LogManager.ReconfigExistingLoggers();
                    }
                }

                // The same named logger is returned whether or not a rebuild happened.
                return LogManager.GetLogger("LandeNor");
            }
        }

        /// <summary>
        /// Включить журнал задач клиента
        /// </summary>
        public static void EnableLog(bool attachToWindow = true)
        {
            // This is set before anything else, so a Logger access made during this method sees
            // today's date and does not start another rebuild.
            FileCreatedDate = DateTime.Now;
            ConfigureNLogInternalDiagnostics();

            LoggingConfiguration config = new LoggingConfiguration();

            //сконфигурировать консольный льготчик
            RichTextBoxTarget nlogRichTextBoxTarget = null;
            if (attachToWindow)
            {
                nlogRichTextBoxTarget = new RichTextBoxTarget();
                nlogRichTextBoxTarget.Layout = "${longdate} ${message} ${exception:format=tostring}";
                nlogRichTextBoxTarget.ControlName = "logBox";
                nlogRichTextBoxTarget.FormName = "MainForm";
                // The Logger getter looks up this name to decide whether to rebuild with the
                // window attached.
                nlogRichTextBoxTarget.Name = "consoleLogger";
                nlogRichTextBoxTarget.UseDefaultRowColoringRules = true;
            }

            //сконфигурировать файловый льготчик
            FileTarget fileNlogTarget = new FileTarget();
            fileNlogTarget.Layout = "${longdate} ${message} ${exception:format=tostring}";
            // The file name is the date as day.month.year, whatever the culture's date separator.
            fileNlogTarget.FileName = $"{ResolveLogDirectory()}\\{DateTime.Now.Date:dd.MM.yyyy}.log";
            // Keeping the file open with concurrent writes enabled lets several writers share the
            // daily file.
            fileNlogTarget.KeepFileOpen = true;
            fileNlogTarget.ConcurrentWrites = true;
            fileNlogTarget.Name = "fileLogger";

            if (nlogRichTextBoxTarget != null)
            {
                config.AddTarget(nlogRichTextBoxTarget);
            }
            if (fileNlogTarget != null)
            {
                config.AddTarget(fileNlogTarget);
            }

            // Step 5. Define rules
            // https://github.com/nlog/NLog/wiki/Configuration-file#rules

            var nlogLevelFileLog = LogLevel.Info;
            // A setting value that matches no case leaves the file level at Info.
            switch (SettingsData.Instant.LogToFileLevel)
            {
                case MinLogLevel.Info:
                    nlogLevelFileLog = LogLevel.Info;
                    break;

                case MinLogLevel.Debug:
                    nlogLevelFileLog = LogLevel.Debug;
                    break;

                case MinLogLevel.Warnings:
                    nlogLevelFileLog = LogLevel.Warn;
                    break;

                case MinLogLevel.Errors:
                    nlogLevelFileLog = LogLevel.Error;
                    break;

                case MinLogLevel.Trace:
                    nlogLevelFileLog = LogLevel.Trace;
                    break;

                case MinLogLevel.Off:
                    nlogLevelFileLog = LogLevel.Off;
                    break;
            }

            var nlogLevelWindowLog = LogLevel.Info;
            // This mapping is the same as for the file, but for the window target. Again, an
            // unmatched value leaves Info.
            switch (SettingsData.Instant.LogToWindowLevel)
            {
                case MinLogLevel.Info:
                    nlogLevelWindowLog = LogLevel.Info;
                    break;

                case MinLogLevel.Debug:
                    nlogLevelWindowLog = LogLevel.Debug;
                    break;

                case MinLogLevel.Warnings:
                    nlogLevelWindowLog = LogLevel.Warn;
                    break;

                case MinLogLevel.Errors:
                    nlogLevelWindowLog = LogLevel.Error;
                    break;

                case MinLogLevel.Trace:
                    nlogLevelWindowLog = LogLevel.Trace;
                    break;

                case MinLogLevel.Off:
                    nlogLevelWindowLog = LogLevel.Off;
                    break;
            }

            // A target logs from its chosen level up to Fatal; Off on both ends disables the rule.
            var maxLevelFileLog = nlogLevelFileLog == LogLevel.Off ? LogLevel.Off : LogLevel.Fatal;
            var maxLevelWindowLog = nlogLevelWindowLog == LogLevel.Off ? LogLevel.Off : LogLevel.Fatal;

            if (nlogRichTextBoxTarget != null)
            {
                // Example: Warnings maps to Warn, so the window gets Warn, Error and Fatal.
                config.AddRule(nlogLevelWindowLog, maxLevelWindowLog, nlogRichTextBoxTarget); //compact
            }
            config.AddRule(nlogLevelFileLog, maxLevelFileLog, fileNlogTarget); //compact

            // Assigning the configuration replaces the previous one whole, including its targets.
            LogManager.Configuration = config;  // Step 6. NLog автоматически вызывает Configure и сохраняет конфигурацию во внутренней переменной
        }

        private static string GetDefaultLogDirectory()
        {
            // This falls back to the Logs folder beside the executable, and it is shared by both
            // the internal log and the fallback path.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        }

        private static void ConfigureNLogInternalDiagnostics()
        {
            // Any failure here is swallowed, so logging setup continues even when the internal log
            // cannot be placed.
            try
            {
                var logDirectory = GetDefaultLogDirectory();
                Directory.CreateDirectory(logDirectory);
                NLog.Common.InternalLogger.LogFile = Path.Combine(logDirectory, "nlog-internal.log");
                NLog.Common.InternalLogger.LogLevel = LogLevel.Warn;
            }
            catch
            {
                // Внутренняя диагностика не должна блокировать запуск агента.
            }
        }

        private static string ResolveLogDirectory()
        {
            string configuredDirectory = null;
            try
            {
                // A failure to read settings is only noted in NLog's internal log, and the default
                // directory is used instead.
                configuredDirectory = SettingsData.Instant.LogFilePath;
            }
            catch (Exception ex)
            {
                NLog.Common.InternalLogger.Error(ex, "Не удалось прочитать путь к журналу из настроек. Используется каталог по умолчанию.");
            }

            // A blank path or exactly the C: drive root is replaced by the default Logs folder.
            if (string.IsNullOrWhiteSpace(configuredDirectory) || configuredDirectory == "C:\\")
            {
                configuredDirectory = GetDefaultLogDirectory();
            }

            try
            {
                Directory.CreateDirectory(configuredDirectory);
                return configuredDirectory;
            }
            catch (Exception ex)
            {
                var fallbackDirectory = GetDefaultLogDirectory();
                NLog.Common.InternalLogger.Error(ex, "Каталог журнала '{0}' недоступен для записи. Используется каталог рядом с приложением: '{1}'.", configuredDirectory, fallbackDirectory);
                // If this call also fails, the exception leaves EnableLog uncaught.
                Directory.CreateDirectory(fallbackDirectory);
                return fallbackDirectory;
            }
        }
    }
}
