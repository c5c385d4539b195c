/*
 * Sends an exception's stack trace, or a plain message when no exception is given, to a remote
 * callstack handler, but only while the global configuration's ReportOnExceptions flag is on. A
 * failure during the send is caught, so a failed report does not reach the caller.
 */
#region

using System;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;
using NCollector.Callstack;

#endregion

namespace NCollector.Helper
{
    public class CallstackReporter : ICallstackReporter
    {
        public void ReportExceptionIfReportingEnabled(Exception exception, string exceptionMessage)
        {
            string callstack;

            // A null exception makes the message the payload; when an exception is given, the
            // message argument is ignored.
            if (exception != null)
            {
                callstack = ExceptionUtils.GenerateStackTrace(exception);
            }
            else
            {
                callstack = exceptionMessage;
            }

            if (WebripperConfiguration.Instance.ReportOnExceptions)
            {
                using (CallstackHandlerClient client = new CallstackHandlerClient())
                {
                    try
                    {
                        string app = "ncollector" + GetType().Assembly.GetName().Version.ToString();
                        client.ReportCallstack(app, callstack);
                    }
                    catch (Exception)
                    {
                        // Aborting instead of rethrowing drops the failed report, and the using
                        // block then disposes the client.
                        client.Abort();
                    }
                }
            }
        }
    }
}
