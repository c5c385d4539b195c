// Stand-in for the crash-report web service: a console program that listens on loopback and
// prints each crash report it receives.
using System;
using System.Threading;

namespace CallstackService
{
    /// <summary>
    /// CallstackService [port | prefix]: listens on http://127.0.0.1:8733/CallstackHandler.svc/
    /// (or on the given port or HttpListener prefix) until stopped with Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port;
            var prefix = args.Length == 0 ? "http://127.0.0.1:8733/CallstackHandler.svc/"
                : int.TryParse(args[0], out port) ? "http://127.0.0.1:" + port + "/CallstackHandler.svc/"
                : args[0];

            var listener = new CallstackListener(prefix);
            listener.ReportReceived += (sender, report) =>
            {
                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} report from {1}:", DateTime.Now, report.ProductIdentifier);
                Console.WriteLine(report.Callstack);
                Console.WriteLine();
            };
            listener.Start();
            Console.WriteLine("Listening on " + prefix + " (Ctrl+C to stop)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
