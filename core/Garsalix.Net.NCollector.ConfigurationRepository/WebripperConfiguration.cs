using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garsalix.Utils.Interfaces;

namespace Garsalix.Net.NCollector.ConfigurationRepository
{
    /// <summary>
    /// The program's settings, kept as XML in "settings.xml" in the per-user settings folder. A
    /// missing or unreadable file gives the defaults. Setters change the settings in memory only;
    /// Save writes them, and so does each update of a recent list.
    /// </summary>
    public class WebripperConfiguration
    {
        /// <summary>
        /// The most items a recent list keeps.
        /// </summary>
        public const int MaxRecentItems = 10;

        private static ILog Log = Garsalix.Utils.Log.For(typeof(WebripperConfiguration));
        private static readonly Lazy<WebripperConfiguration> _instance = new Lazy<WebripperConfiguration>(Load);
        private readonly object _lock = new object();
        private List<RecentUrl> _recentUrls = new List<RecentUrl>();
        private List<RecentExtension> _recentExtensions = new List<RecentExtension>();

        private WebripperConfiguration()
        {
            var documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NCollector Studio");
            ProjectsFolder = Path.Combine(documents, "Projects");
            DownloadsFolder = Path.Combine(documents, "Downloads");
            SearchProvidersFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SearchProviders");
            ImageExtensions = new List<string> { ".gif", ".png", ".bmp", ".tif", ".tiff", ".webp" };
            PhotoExtensions = new List<string> { ".jpg", ".jpeg" };
            VideoExtensions = new List<string> { ".avi", ".mpg", ".mpeg", ".mp4", ".m4v", ".wmv", ".mov", ".flv", ".mkv", ".webm" };
            DocumentExtensions = new List<string> { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".odt", ".rtf", ".txt" };
            AudioExtensions = new List<string> { ".mp3", ".wav", ".wma", ".ogg", ".flac", ".aac", ".m4a", ".mid" };
        }

        /// <summary>
        /// The settings of the current user, read from the settings file on first use.
        /// </summary>
        public static WebripperConfiguration Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// The folder of the project files; by default "NCollector Studio/Projects" in the
        /// user's documents.
        /// </summary>
        public string ProjectsFolder { get; set; }

        /// <summary>
        /// The folder under which new projects save their files; by default
        /// "NCollector Studio/Downloads" in the user's documents.
        /// </summary>
        public string DownloadsFolder { get; set; }

        /// <summary>
        /// The folder of the search provider files; by default "SearchProviders" beside the
        /// program.
        /// </summary>
        public string SearchProvidersFolder { get; set; }

        /// <summary>
        /// Whether crash reports are sent; off by default.
        /// </summary>
        public bool ReportOnExceptions { get; set; }

        // The extension groups, names with their leading dot, are the program's own and are not
        // part of the settings file.
        public IList<string> ImageExtensions { get; private set; }
        public IList<string> PhotoExtensions { get; private set; }
        public IList<string> VideoExtensions { get; private set; }
        public IList<string> DocumentExtensions { get; private set; }
        public IList<string> AudioExtensions { get; private set; }

        /// <summary>
        /// The recently used start addresses, most recent first; a new list on each call.
        /// </summary>
        public IEnumerable<RecentUrl> RecentUrls
        {
            get
            {
                lock (_lock)
                {
                    return _recentUrls.ToList();
                }
            }
        }

        /// <summary>
        /// The recently used extensions, most recent first; a new list on each call.
        /// </summary>
        public IEnumerable<RecentExtension> RecentExtensions
        {
            get
            {
                lock (_lock)
                {
                    return _recentExtensions.ToList();
                }
            }
        }

        private static string SettingsFilePath
        {
            get { return Path.Combine(Garsalix.Utils.Log.SettingsDirectory, "settings.xml"); }
        }

        /// <summary>
        /// Puts the addresses, in their order, before the earlier ones, drops repeats (ignoring
        /// case) and keeps at most MaxRecentItems; then saves the settings.
        /// </summary>
        public void UpdateRecentUrls(IEnumerable<string> urls)
        {
            lock (_lock)
            {
                _recentUrls = MostRecentFirst(urls, _recentUrls.Select(recent => recent.Url), StringComparer.OrdinalIgnoreCase)
                    .Select(url => new RecentUrl { Url = url }).ToList();
            }
            Save();
        }

        /// <summary>
        /// Puts the extensions, in their order, before the earlier ones, drops repeats (case
        /// counts, as it does for a project's extensions) and keeps at most MaxRecentItems; then
        /// saves the settings.
        /// </summary>
        public void UpdateRecentExtensions(IEnumerable<string> extensions)
        {
            lock (_lock)
            {
                _recentExtensions = MostRecentFirst(extensions, _recentExtensions.Select(recent => recent.Name), StringComparer.Ordinal)
                    .Select(name => new RecentExtension { Name = name }).ToList();
            }
            Save();
        }

        /// <summary>
        /// Writes the settings file. A failure is logged, not thrown.
        /// </summary>
        public void Save()
        {
            XElement root;
            lock (_lock)
            {
                root = new XElement("Settings",
                    new XElement("ProjectsFolder", ProjectsFolder),
                    new XElement("DownloadsFolder", DownloadsFolder),
                    new XElement("SearchProvidersFolder", SearchProvidersFolder),
                    new XElement("ReportOnExceptions", ReportOnExceptions),
                    new XElement("RecentUrls", _recentUrls.Select(recent => new XElement("Url", recent.Url))),
                    new XElement("RecentExtensions", _recentExtensions.Select(recent => new XElement("Extension", recent.Name))));
            }
            try
            {
                root.Save(SettingsFilePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.ErrorMessage(string.Format("Unable to save the settings to \"{0}\"", SettingsFilePath), ex);
            }
        }

        private static IEnumerable<string> MostRecentFirst(IEnumerable<string> newest, IEnumerable<string> earlier, StringComparer comparer)
        {
            return (newest ?? Enumerable.Empty<string>()).Concat(earlier)
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct(comparer)
                .Take(MaxRecentItems)
                .ToList();
        }

        /// <summary>
        /// Reads the settings file; settings it lacks keep their defaults, and a file that cannot
        /// be read gives the defaults alone.
        /// </summary>
        private static WebripperConfiguration Load()
        {
            var path = SettingsFilePath;
            if (!File.Exists(path))
            {
                return new WebripperConfiguration();
            }
            try
            {
                var root = XDocument.Load(path).Root;
                var configuration = new WebripperConfiguration();
                configuration.ProjectsFolder = (string)root.Element("ProjectsFolder") ?? configuration.ProjectsFolder;
                configuration.DownloadsFolder = (string)root.Element("DownloadsFolder") ?? configuration.DownloadsFolder;
                configuration.SearchProvidersFolder = (string)root.Element("SearchProvidersFolder") ?? configuration.SearchProvidersFolder;
                configuration.ReportOnExceptions = (bool?)root.Element("ReportOnExceptions") ?? false;
                configuration._recentUrls = root.Elements("RecentUrls").Elements("Url").Select(e => new RecentUrl { Url = e.Value }).ToList();
                configuration._recentExtensions = root.Elements("RecentExtensions").Elements("Extension").Select(e => new RecentExtension { Name = e.Value }).ToList();
                return configuration;
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("Unable to read the settings from \"{0}\"; the defaults are used", path), ex);
                return new WebripperConfiguration();
            }
        }
    }
}
