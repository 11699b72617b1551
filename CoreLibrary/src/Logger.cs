/*
 * Wraps log4net behind static methods. The static constructor runs before the first use of Logger:
 * it points a global log4net property at a log file under the local application data folder and
 * then loads the XML configuration. Callers must call SetLogManager once to choose the named
 * logger. After that, LogMessage maps each logLevel value onto the matching log4net call.
 */
using log4net;
using log4net.Config;
using System;

namespace CoreLibrary
{
    public static class Logger
    {
        private static ILog _log;
        readonly static string path_AppData;
        readonly static string logFileFolder;

        static Logger()
        {
            path_AppData = Environment.GetFolderPath
                (Environment.SpecialFolder.LocalApplicationData);

            logFileFolder = path_AppData + @"\CalteZa\DIEP\";

            // The property is set before Configure runs, so a configuration that refers to
            // LogFilePath sees this value when its appenders are built.
            GlobalContext.Properties["LogFilePath"] = logFileFolder + "Logfile.txt";
            XmlConfigurator.Configure();  
        }

        public static void SetLogManager(string logSource)
        {
            // Replaces any logger chosen earlier, so later LogMessage calls all go to the most
            // recent source.
            _log = LogManager.GetLogger(logSource); //Logsource: definiert außerdem appender
        }
        /// <summary>
        /// SetLogManager must be called first, because _log stays null until then. Values outside
        /// the five levels throw NotSupportedException.
        /// </summary>
        public static void LogMessage(logLevel lvl, string message)
        {
            switch (lvl)
            {
                case logLevel.Fatal:
                    _log.Fatal(message);
                    break;
                case logLevel.Error:
                    _log.Error(message);
                    break;
                case logLevel.Info:
                    _log.Info(message);
                    break;
                case logLevel.Debug:
                    _log.Debug(message);
                    break;
                case logLevel.Warning:
                    _log.Warn(message);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Level names chosen by callers. LogMessage maps them by name rather than by number, so the
    /// order of these members does not matter.
    /// </summary>
    public enum logLevel
    {
        Fatal,
        Error,
        Debug,
        Info,
        Warning
    }
}
