// Stand-in for the crash-report web service (the ICallstackHandler SOAP service the studio's
// CallstackReporter sends to): answers ReportCallstack as a WCF BasicHttpBinding (SOAP 1.1)
// service would, and keeps each report it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace CallstackService
{
    /// <summary>
    /// One crash report as received.
    /// </summary>
    public class CallstackReport : EventArgs
    {
        public string ProductIdentifier { get; set; }
        public string Callstack { get; set; }
    }

    /// <summary>
    /// Listens with HttpListener on a prefix such as http://127.0.0.1:8733/CallstackHandler.svc/
    /// and answers each ReportCallstack request with an empty ReportCallstackResponse.
    /// </summary>
    public class CallstackListener : IDisposable
    {
        public const string ServiceNamespace = "http://www.garsalix-software.com.services";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<CallstackReport> _received = new List<CallstackReport>();

        public CallstackListener(string prefix)
        {
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        /// <summary>
        /// Raised on the listening thread for each report received.
        /// </summary>
        public event EventHandler<CallstackReport> ReportReceived;

        /// <summary>
        /// The reports received so far.
        /// </summary>
        public IList<CallstackReport> Received
        {
            get
            {
                lock (_received)
                {
                    return _received.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts listening on a background thread.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "CallstackListener" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Failed to answer a request: " + ex.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            CallstackReport report = null;
            if (context.Request.HttpMethod == "POST")
            {
                report = Parse(context.Request.InputStream);
            }
            if (report == null)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }

            lock (_received)
            {
                _received.Add(report);
            }
            var handler = ReportReceived;
            if (handler != null)
            {
                handler(this, report);
            }

            var answer = Encoding.UTF8.GetBytes(
                "<s:Envelope xmlns:s=\"" + SoapNamespace + "\"><s:Body><ReportCallstackResponse xmlns=\"" +
                ServiceNamespace + "\"/></s:Body></s:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.Close(answer, false);
        }

        /// <summary>
        /// Reads the ReportCallstack element of a SOAP 1.1 envelope; null when there is none.
        /// </summary>
        private static CallstackReport Parse(Stream body)
        {
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.Load(body);
            }
            catch (XmlException)
            {
                return null;
            }
            var calls = doc.GetElementsByTagName("ReportCallstack", ServiceNamespace);
            if (calls.Count == 0)
            {
                return null;
            }
            var call = (XmlElement)calls[0];
            var product = call["productIdentifier", ServiceNamespace];
            var callstack = call["callstack", ServiceNamespace];
            return new CallstackReport
            {
                ProductIdentifier = product == null ? null : product.InnerText,
                Callstack = callstack == null ? null : callstack.InnerText
            };
        }
    }
}
