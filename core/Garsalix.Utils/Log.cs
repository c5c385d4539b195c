using System;
using System.IO;
using Garsalix.Utils.Interfaces;

namespace Garsalix.Utils
{
    /// <summary>
    /// Writes log lines to "ncollector.log" in the per-user settings folder
    /// (LocalApplicationData/NCollector), the folder that also holds the licence and the settings.
    /// </summary>
    public class Log : ILog
    {
        private static readonly object _lock = new object();
        private readonly string _source;

        private Log(string source)
        {
            _source = source;
        }

        /// <summary>
        /// The per-user settings folder, created on first use.
        /// </summary>
        public static string SettingsDirectory
        {
            get
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NCollector");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static ILog For(Type type)
        {
            return new Log(type.FullName);
        }

        public void InfoMessage(string message)
        {
            Write("INFO", message, null);
        }

        public void ErrorMessage(string message)
        {
            Write("ERROR", message, null);
        }

        public void ErrorMessage(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        public void ErrorMessage(string format, Exception exception, params object[] args)
        {
            Write("ERROR", string.Format(format, args), exception);
        }

        public string LogFilePath()
        {
            return Path.Combine(SettingsDirectory, "ncollector.log");
        }

        /// <summary>
        /// A failure to write the log is swallowed, so logging never breaks the caller.
        /// </summary>
        private void Write(string level, string message, Exception exception)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, level, _source, message);
            if (exception != null)
            {
                line += Environment.NewLine + ExceptionUtils.GenerateStackTrace(exception);
            }
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(LogFilePath(), line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
