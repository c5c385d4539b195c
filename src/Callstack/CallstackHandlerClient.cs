using System.Runtime.Serialization;
using System.ServiceModel;

namespace NCollector.Callstack
{
    /// <summary>
    /// WCF client of the crash-report service. The default constructor takes its endpoint from
    /// the client section of the program's configuration file (contract
    /// "Callstack.ICallstackHandler").
    /// </summary>
    public class CallstackHandlerClient : ClientBase<ICallstackHandler>, ICallstackHandler
    {
        public CallstackHandlerClient()
        {
        }

        /// <summary>
        /// Sends one report: the product and version it comes from, and the stack trace.
        /// </summary>
        public void ReportCallstack(string productIdentifier, string callstack)
        {
            Channel.ReportCallstack(productIdentifier, callstack);
        }
    }

    /// <summary>
    /// The fault the service returns when it cannot take a report.
    /// </summary>
    [DataContract(Name = "FaultBase", Namespace = "http://schemas.datacontract.org/2004/07/Garsalix.WebSite.Services")]
    public class FaultBase
    {
    }
}
