using System;

namespace Garsalix.Utils.Interfaces
{
    /// <summary>
    /// A logger for one type; every logger writes to the same log file.
    /// </summary>
    public interface ILog
    {
        void InfoMessage(string message);
        void ErrorMessage(string message);
        void ErrorMessage(string message, Exception exception);
        void ErrorMessage(string format, Exception exception, params object[] args);

        /// <summary>
        /// The full path of the log file.
        /// </summary>
        string LogFilePath();
    }
}
