/*
 * Drives the console program, the stop dialog and the crash reporter end to end. Each instance
 * starts a local test site whose index page links one page and embeds one PNG, and that page links
 * a second PNG. SaveProject writes a FileRip project for that site. Dispose stops the site and
 * deletes the temp folder and the log named after the project. Being in the WebripperConfiguration
 * collection keeps these tests from running in parallel with others in that collection. The crash
 * test sends its report from a second application domain whose configuration points the client at
 * an in-process listener.
 */
extern alias ncollectorconsole;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Caliburn.Micro;
using CallstackService;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Spider;
using NCollector.Helper;
using NCollector.ViewModels;
using NCollector.ViewModels.Interfaces;
using NCollector.ViewModels.Messages;
using NCollectorStudio.ProjectSchema.v01;
using NCollectorStudio.Repository;
using NCollectorStudio.Repository.Core;
using Xunit;
using ConsoleProgram = ncollectorconsole::NCollector.Console.Program;

namespace NCollectorStudio.Tests
{
    using ProjectSchema = global::NCollectorStudio.ProjectSchema.v01.ProjectSchema;

    /// <summary>
    /// The console runner, the stop dialog and crash reports.
    /// </summary>
    [Collection("WebripperConfiguration")]
    public class RunStopAndCrashReportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "RunStopAndCrashReportTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One unique name serves both as the project name and as the log file name deleted in
        /// Dispose.
        /// </summary>
        private readonly string _name = "RunStopAndCrashReportTests " + Guid.NewGuid().ToString("N");
        private readonly TestSite _site = new TestSite();

        public RunStopAndCrashReportTests()
        {
            Directory.CreateDirectory(_folder);
            // Two pages are scanned, index and a.html, and two PNGs are saved. These are the
            // counts the console test expects.
            _site.Add("/index.html", "text/html", "<html><body><a href='a.html'>a</a><img src='logo.png'></body></html>");
            _site.Add("/a.html", "text/html", "<html><body><a href='photo.png'>photo</a></body></html>");
            _site.Add("/logo.png", "image/png", "logo");
            _site.Add("/photo.png", "image/png", "photo");
        }

        public void Dispose()
        {
            _site.Dispose();
            Directory.Delete(_folder, true);
            File.Delete(Path.Combine(Garsalix.Utils.Log.SettingsDirectory, _name + ".log"));
        }

        [Fact]
        public void ConsoleRefusesToRunWithoutLicence()
        {
            // Main exits with 2 when there is no licence, before any request reaches the site or
            // the target folder is made. The other tests call RunProject directly.
            Assert.Equal(2, ConsoleProgram.Main(new[] { SaveProject() }));
            Assert.Empty(_site.Requests);
            Assert.False(Directory.Exists(Path.Combine(_folder, "target")));
        }

        [Fact]
        public void ConsoleRunsTheProjectAndRecordsItsFiles()
        {
            var output = new StringWriter();
            // A successful run exits with 0 and prints a summary with the page and file counts.
            Assert.Equal(0, ConsoleProgram.RunProject(SaveProject(), output));

            var target = Path.Combine(_folder, "target");
            Assert.Contains("Done: 2 pages scanned, 2 files saved", output.ToString());
            using (var links = new SessionLinkRepository(target, ProjectRepositoryMode.ReadOnly))
            {
                var saved = links.LoadWithStatus(SessionLinkStatus.Success);
                Assert.Equal(2, saved.Count);
                // Each Success link's LocalRelativePath, resolved under the target folder, names a
                // file that exists.
                Assert.All(saved, link => Assert.True(File.Exists(Path.Combine(target, link.LocalRelativePath))));
            }
            var state = new ProjectStateRepository(target).Load();
            // After the run the saved state is back to Idle and records both files.
            Assert.Equal(ProjectStatus.Idle, state.Status);
            Assert.Equal(2, state.FilesDownloaded);

            output = new StringWriter();
            // A missing project file and a null path both exit with 1, and the usage line is
            // printed.
            Assert.Equal(1, ConsoleProgram.RunProject(Path.Combine(_folder, "missing.wrp"), output));
            Assert.Equal(1, ConsoleProgram.RunProject(null, output));
            Assert.Contains("Usage: NCollectorConsole <project.wrp>", output.ToString());

            // A target folder beneath a file can't be created, so the run fails outright.
            File.WriteAllText(Path.Combine(_folder, "file"), string.Empty);
            // A setup failure exits with 3, which is distinct from the usage error.
            Assert.Equal(3, ConsoleProgram.RunProject(SaveProject(Path.Combine(_folder, "file", "target")), output));
            Assert.Contains("The run failed: ", output.ToString());
        }

        [Fact]
        public void StopDialogStopsReconfiguresOrLetsTheRunGoOn()
        {
            // IoC.GetInstance is static, so the stub shell is installed for every lookup and the
            // previous resolver is restored in finally.
            var previous = IoC.GetInstance;
            var shell = new Shell();
            IoC.GetInstance = (type, key) => shell;
            try
            {
                var events = new EventAggregator();
                var modified = new List<ModifyProjectMessage>();
                var recorder = new Recorder(modified);
                events.Subscribe(recorder);
                var project = new ProjectSchema { Name = _name, TargetFolder = _folder };
                // Each press installs a fresh spider, so one button's stop doesn't carry over to
                // the next. Stop mode always allows Reconfigure.
                Func<Action<StopConfirmViewModel>, StopConfirmViewModel> press = button =>
                {
                    shell.CurrentSpider = new WebripperSpider(project);
                    var dialog = new StopConfirmViewModel(events) { DialogMode = StopDialogMode.Stop, Project = project };
                    Assert.True(dialog.CanReconfigure);
                    button(dialog);
                    return dialog;
                };

                // Stop halts the spider and sends no ModifyProjectMessage.
                Assert.Equal(StopConfirmResult.Stop, press(dialog => dialog.Stop()).ResultState);
                Assert.True(shell.CurrentSpider.IsStopped);
                Assert.Empty(modified);
                // Reconfigure also halts the spider, and publishes exactly one message carrying
                // the same project instance.
                Assert.Equal(StopConfirmResult.Reconfigure, press(dialog => dialog.Reconfigure()).ResultState);
                Assert.True(shell.CurrentSpider.IsStopped);
                Assert.Same(project, Assert.Single(modified).Project);
                // Cancel leaves the spider running.
                Assert.Equal(StopConfirmResult.Cancel, press(dialog => dialog.Cancel()).ResultState);
                Assert.False(shell.CurrentSpider.IsStopped);

                // End mode disables Reconfigure and its text mentions closing.
                var closing = new StopConfirmViewModel(events) { DialogMode = StopDialogMode.End, Project = project };
                Assert.False(closing.CanReconfigure);
                Assert.Contains("closing", closing.DialogText);
                // Keeps the recorder reachable to this point, since the event aggregator may hold
                // its subscribers weakly.
                GC.KeepAlive(recorder);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void CrashReportReachesTheServiceWithProductTagAndStackTrace()
        {
            // The reporter's client reads its endpoint from the program's configuration, so it
            // runs in a domain whose configuration points at the service.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 makes the system pick a free port, which is read and then released
            // for the service to use.
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/CallstackHandler.svc";
            listener.Stop();
            var config = Path.Combine(_folder, "reporter.config");
            File.WriteAllText(config, "<configuration><system.serviceModel><client><endpoint address=\"" + address +
                "\" binding=\"basicHttpBinding\" contract=\"Callstack.ICallstackHandler\" /></client></system.serviceModel></configuration>");

            using (var service = new CallstackListener(address))
            {
                service.Start();
                // The new domain loads assemblies from the same base directory but takes its
                // configuration from the file written above.
                var domain = AppDomain.CreateDomain("Reporter", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    // ReportSender derives from MarshalByRefObject, so this returns a proxy and
                    // Send runs inside the new domain.
                    var sender = (ReportSender)domain.CreateInstanceAndUnwrap(typeof(ReportSender).Assembly.FullName, typeof(ReportSender).FullName);
                    sender.Send();
                }
                finally
                {
                    // Unloading in finally releases the domain even when Send throws.
                    AppDomain.Unload(domain);
                }

                var report = Assert.Single(service.Received);
                // The product tag is "ncollector" followed by the reporter assembly's version.
                Assert.Equal("ncollector" + typeof(CallstackReporter).Assembly.GetName().Version, report.ProductIdentifier);
                Assert.Contains("System.InvalidOperationException: broken", report.Callstack);
                Assert.Contains("ReportSender.Send", report.Callstack);
            }
        }

        private string SaveProject(string target = null)
        {
            // With no target given, the project writes to a "target" folder under the test folder.
            var project = new ProjectSchema { Name = _name, TargetFolder = target ?? Path.Combine(_folder, "target"), ProjectType = SchemaProjectType.FileRip };
            project.AddUrl(_site.BaseUrl + "index.html");
            // An empty level text matches every level, so PNGs are saved at any depth.
            project.DownloaderOptions.AddExtension(".png", "");
            var path = Path.Combine(_folder, "project.wrp");
            project.Save(path);
            return path;
        }

        /// <summary>
        /// Sends one report with reporting on, in the domain it is created in.
        /// </summary>
        public class ReportSender : MarshalByRefObject
        {
            public void Send()
            {
                // The setting is changed only on the Instance in this domain, and the old value is
                // put back in finally.
                var reportOnExceptions = WebripperConfiguration.Instance.ReportOnExceptions;
                WebripperConfiguration.Instance.ReportOnExceptions = true;
                try
                {
                    // Throwing and catching gives the exception a stack trace that names Send,
                    // which the test asserts on.
                    throw new InvalidOperationException("broken");
                }
                catch (InvalidOperationException ex)
                {
                    new CallstackReporter().ReportExceptionIfReportingEnabled(ex, ex.Message);
                }
                finally
                {
                    WebripperConfiguration.Instance.ReportOnExceptions = reportOnExceptions;
                }
            }
        }

        private class Recorder : IHandle<ModifyProjectMessage>
        {
            /// <summary>
            /// The list is shared with the test, which reads the messages recorded here.
            /// </summary>
            private readonly List<ModifyProjectMessage> _messages;

            public Recorder(List<ModifyProjectMessage> messages)
            {
                _messages = messages;
            }

            public void Handle(ModifyProjectMessage message)
            {
                _messages.Add(message);
            }
        }

        /// <summary>
        /// Only CurrentSpider is used by the stop dialog tests; every other member is an inert
        /// stub.
        /// </summary>
        private class Shell : IShellViewModel
        {
            public WebripperSpider CurrentSpider { get; set; }
            public string ApplicationName { get { return null; } }
            public string ApplicationTitle { get { return null; } }
            public void ShowOverlay() { }
            public void HideOverlay() { }
            public Task DisplayStopDialog(StopDialogMode mode) { return Task.FromResult(0); }
            public void DisplayGoogleSearchWizard() { }
            public void DisplayBingSearchWizard() { }
            public void DisplaySinglePageOptimizedOfflineWizard(string input) { }
            public void DisplayNewsSiteOptimizedOfflineWizard(string input) { }
            public void DisplayCompleteOptimizedOfflineWizard(string input) { }
            public void DisplayNewFileRipWizard(string input) { }
            public void DisplayNewMirrorWizard(string input) { }
            public void DisplayNewOfflineBrowseWizard(string input) { }
            public void DisplayNewSearchWizard() { }
            public void DisplayImageOptimizedWizard(string input) { }
            public void DisplayVideoOptimizedWizard(string input) { }
            public void DisplayDocumentOptimizedWizard(string input) { }
            public void DisplayMusicOptimizedWizard(string input) { }
            public void ImportProject(string input) { }
        }
    }
}

namespace Callstack
{
    /// <summary>
    /// Mono's WCF finds the type of an endpoint's contract name ("Callstack.ICallstackHandler") by
    /// looking the name up in each loaded assembly, and fails at the studio's, whose WPF types
    /// don't load here. The test assembly is loaded first and has a type of that name, so the
    /// lookup ends there, on the studio's contract.
    /// </summary>
    internal interface ICallstackHandler : NCollector.Callstack.ICallstackHandler
    {
    }
}
