using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;
using System.Text;

namespace BralaZa.LandeNor.KKMAgent
{
    /// <summary>
    /// Журнал агента ККМ: ежедневные файлы в папке, которую открывает кнопка "Сохраненные журналы".
    /// Логгер "LandeNor" общий с журналом оборудования (HardwareLog), поэтому его записи попадают туда же.
    /// </summary>
    public class KKMAgentLog
    {
        private static readonly object sync = new object();

        private static DateTime FileCreatedDate { get; set; }

        /// <summary>
        /// При смене дня конфигурация пересоздается, и запись идет в файл нового дня.
        /// </summary>
        public static Logger Logger
        {
            get
            {
                lock (sync)
                {
                    if (DateTime.Now.Date > FileCreatedDate.Date)
                    {
                        EnableLog();
                        LogManager.ReconfigExistingLoggers();
                    }
                }
                return LogManager.GetLogger("LandeNor");
            }
        }

        public static string LogDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "BralaZa",
                    "KKMAgent",
                    "logs");
            }
        }

        /// <summary>
        /// Включить журнал агента
        /// </summary>
        public static void EnableLog()
        {
            FileCreatedDate = DateTime.Now;
            Directory.CreateDirectory(LogDirectory);

            LoggingConfiguration config = new LoggingConfiguration();

            //сконфигурировать файловый логгер
            FileTarget fileNlogTarget = new FileTarget();
            fileNlogTarget.Layout = "${longdate} ${level} ${message} ${exception:format=tostring}";
            fileNlogTarget.FileName = Path.Combine(LogDirectory, $"{DateTime.Now:yyyy-MM-dd}.log");
            fileNlogTarget.Encoding = Encoding.UTF8;
            fileNlogTarget.KeepFileOpen = true;
            fileNlogTarget.ConcurrentWrites = true;
            fileNlogTarget.Name = "fileLogger";
            config.AddTarget(fileNlogTarget);
            config.AddRule(LogLevel.Info, LogLevel.Fatal, fileNlogTarget);

            LogManager.Configuration = config;
        }
    }
}
