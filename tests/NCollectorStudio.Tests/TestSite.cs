/*
 * Serves fixed pages from an HttpListener on a loopback port that the constructor finds free. A
 * background thread accepts requests and hands each to the thread pool. Answer logs the path and
 * query, then looks up the page registered through Add and writes its bytes, a 401 or a 404.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NCollectorStudio.Tests
{
    /// <summary>
    /// A small web site on 127.0.0.1 (a free port) for crawl tests: each path (with its query,
    /// if any; escaped or not) serves a content type and bytes; a page with a required header answers 401
    /// unless the request's header contains the value. Other paths answer 404.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Each path maps to its content type, body, required header name and required header
        /// value.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<string, byte[], string, string>> _pages = new ConcurrentDictionary<string, Tuple<string, byte[], string, string>>();
        private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();

        public TestSite()
        {
            // Binding to port 0 makes the system choose a free port. That port is read and the
            // probe released, so the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // A background thread can't keep the test process alive after the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// "http://127.0.0.1:port/".
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// The paths and queries asked for so far, in order.
        /// </summary>
        public IList<string> Requests
        {
            // Returns a copy, so the caller can enumerate it while requests keep arriving.
            get { return _requests.ToList(); }
        }

        public void Add(string path, string contentType, string body, string requiredHeader = null, string requiredValue = null)
        {
            Add(path, contentType, Encoding.UTF8.GetBytes(body), requiredHeader, requiredValue);
        }

        public void Add(string path, string contentType, byte[] body, string requiredHeader = null, string requiredValue = null)
        {
            // Registering the same path again replaces its page.
            _pages[path] = Tuple.Create(contentType, body, requiredHeader, requiredValue);
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, and that ends the Serve loop.
            _listener.Close();
        }

        private void Serve()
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
                // Each request is answered on the thread pool, so a slow answer doesn't hold up
                // accepting the next one.
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var url = context.Request.Url;
            _requests.Enqueue(url.PathAndQuery);
            Tuple<string, byte[], string, string> page;
            var response = context.Response;
            // The page is looked up by path and query first, then by the path alone, then by the
            // unescaped path. For example, "/a%20b.jpg?x=1" tries "/a%20b.jpg?x=1", then
            // "/a%20b.jpg", then "/a b.jpg".
            if (!_pages.TryGetValue(url.PathAndQuery, out page) && !_pages.TryGetValue(url.AbsolutePath, out page) && !_pages.TryGetValue(Uri.UnescapeDataString(url.AbsolutePath), out page))
            {
                response.StatusCode = 404;
            }
            else if (page.Item3 != null && (context.Request.Headers[page.Item3] ?? string.Empty).IndexOf(page.Item4, StringComparison.Ordinal) < 0)
            {
                response.StatusCode = 401;
            }
            else
            {
                response.ContentType = page.Item1;
                response.ContentLength64 = page.Item2.Length;
                response.OutputStream.Write(page.Item2, 0, page.Item2.Length);
            }
            try
            {
                // Closing can throw when the client has gone away or the listener is closed. The
                // failure is ignored, because the request was already recorded.
                response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
