using System;

namespace Garsalix.Utils.Interfaces
{
    /// <summary>
    /// Sends an exception's details to the crash-report service when the user allows it.
    /// </summary>
    public interface ICallstackReporter
    {
        void ReportExceptionIfReportingEnabled(Exception exception, string exceptionMessage);
    }
}
