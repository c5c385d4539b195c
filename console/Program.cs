/*
 * Command-line entry point that refuses to run without a valid licence, then loads one project
 * file and crawls it, writing progress and a summary to a text writer. Main checks the licence
 * before looking at the arguments, so an invalid licence gives exit code 2 even when no path is
 * given. RunProject returns 1 for a missing or unreadable project, 3 when the spider reports a run
 * error, and 0 otherwise.
 */
using System;
using System.ComponentModel;
using System.IO;
using Garsalix.Net.NCollector.Core.Import;
using Garsalix.Net.NCollector.Core.Spider;
using Garsalix.Utils.Interfaces;
using NCollector.License;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.Console
{
    /// <summary>
    /// NCollectorConsole &lt;project.wrp&gt;: checks the licence as the studio does, then runs the
    /// project with the studio's spider and prints its progress and figures.
    /// </summary>
    public static class Program
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(Program));

        private const string Usage = "Usage: NCollectorConsole <project.wrp>";

        /// <summary>
        /// Exit codes: 0 the project ran, 1 no readable project was given, 2 no valid licence, 3 the
        /// run failed outright.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                LicensingDescription.CreateLicenseValidator(LicensingDescription.LocalLicenseFile).AssertValidLicense();
            }
            catch (Exception ex)
            {
                Log.ErrorMessage("The licence is not valid.", ex);
                global::System.Console.Error.WriteLine("NCollector Console needs a valid NCollector Studio licence ({0}): {1}",
                    LicensingDescription.LocalLicenseFile, ex.Message);
                return 2;
            }
            // Any argument count other than exactly one passes null, which RunProject answers with
            // the usage text and exit code 1; two arguments, for example, print the usage.
            return RunProject(args.Length == 1 ? args[0] : null, global::System.Console.Out);
        }

        /// <summary>
        /// Loads the project (a .wrp file, else a file of an older format), runs it and writes a
        /// line each time the pages scanned or files saved change, then the run's figures.
        /// </summary>
        public static int RunProject(string path, TextWriter output)
        {
            if (string.IsNullOrEmpty(path))
            {
                output.WriteLine(Usage);
                return 1;
            }
            ProjectSchema project;
            try
            {
                // Result blocks until the load finishes. A null result makes the older-format
                // converter try the same file, and only when both give null does the check below
                // report it.
                project = ProjectSchema.LoadAsync(path).Result ?? VersionTwoSchemaImporter.Convert(path, false);
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("Unable to read the project \"{0}\".", path), ex);
                // Result wraps a failure of the load in an AggregateException, so GetBaseException
                // is used to show the underlying cause.
                output.WriteLine("Unable to read \"{0}\": {1}", path, ex.GetBaseException().Message);
                output.WriteLine(Usage);
                return 1;
            }
            if (project == null)
            {
                output.WriteLine("\"{0}\" is not a project file.", path);
                output.WriteLine(Usage);
                return 1;
            }

            var spider = new WebripperSpider(project);
            // Only these two property changes print a line. The line reads TotalPagesScanned from
            // the spider and DownloadedFiles from its Statistics, so the same handler is attached
            // to both objects below.
            PropertyChangedEventHandler progress = (sender, e) =>
            {
                if (e.PropertyName == "TotalPagesScanned" || e.PropertyName == "DownloadedFiles")
                {
                    output.WriteLine("Level {0}: {1} pages scanned, {2} files saved, {3} failed",
                        spider.CurrentSessionLevel, spider.TotalPagesScanned, spider.Statistics.DownloadedFiles, spider.FailedLinkDownloads);
                }
            };
            spider.PropertyChanged += progress;
            spider.Statistics.PropertyChanged += progress;
            output.WriteLine("Running \"{0}\" into \"{1}\"", project.Name, project.TargetFolder);
            spider.Run();
            // The run's outcome is read as soon as Run returns; a failed run ends with code 3 and
            // no summary.
            if (spider.RunError != null)
            {
                output.WriteLine("The run failed: {0}", spider.RunError.Message);
                return 3;
            }

            var statistics = spider.Statistics;
            // {4:N0} prints the byte count with group separators and no decimals, for example
            // 1234567 as "1,234,567" in an English culture.
            output.WriteLine("Done: {0} pages scanned, {1} files saved, {2} already saved, {3} failed, {4:N0} bytes downloaded.",
                spider.TotalPagesScanned, statistics.DownloadedFiles, spider.FilesAlreadyInCache, spider.FailedLinkDownloads, spider.BytesDownloaded);
            output.WriteLine("Skipped: {0} by robots.txt, {1} outside the allowed domains, {2} not matching the keywords, {3} past the level limit, {4} past the page limit.",
                statistics.LinksNotAllowedByRobot, statistics.LinksIgnoredDomainRestrictions, statistics.LinksNotMatchingKeywordRule,
                statistics.PageNotScannedMaxLevelsReached, statistics.PageNotScannedMaxPagesReached);
            return 0;
        }
    }
}
