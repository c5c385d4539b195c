/*
 * Builds preconfigured ProjectModel instances, one method for each kind of new project. Every
 * method starts from Create, which applies shared defaults, and then overrides only the settings
 * that the preset changes. The defaults are: marked new, named "Default Name", a target folder
 * under the configured downloads folder, Levels 2, MaxPages 0, an empty search phrase, the
 * NCollectorStudio1 user agent, frame removal on, both translators on, and frame and JavaScript
 * links ignored.
 */
using System.IO;
using System.Windows;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core;
using Garsalix.Net.NCollector.Core.Search;
using NCollectorStudio.ProjectSchema.v01;
using NCollector.Model;

namespace NCollector.Model
{
    public static class ProjectModelFactory
    {
        /// <summary>
        /// Offline browsing keeps the default two levels, strips JavaScript, and parses both CSS
        /// files and embedded CSS.
        /// </summary>
        public static ProjectModel InitializeForOfflineBrowse()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.OFFLINE;
            project.RemoveJavascript = true;
            project.ParseCss = true;
            project.ParseEmbeddedCss = true;
            return project;
        }

        /// <summary>
        /// Mirror mode differs from the defaults by turning frame removal off and enabling both CSS
        /// parsers.
        /// </summary>
        public static ProjectModel InitializeForMirrorMode()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.MIRROR;
            project.RemoveFrames = false;
            project.ParseCss = true;
            project.ParseEmbeddedCss = true;
            return project;
        }

        /// <summary>
        /// The search and file-crawler presets share the same settings and differ only in
        /// ProjectType.
        /// </summary>
        public static ProjectModel InitializeForSearch()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.SEARCH;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            return project;
        }

        public static ProjectModel InitializeForFileCrawler()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.DOWNLOADER;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            return project;
        }

        /// <summary>
        /// Stores the given provider as it is, with no null check.
        /// </summary>
        public static ProjectModel InitializeSimpleSearch(SearchProvider searchProvider)
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.SEARCHPROVIDER;
            project.SelectedProvider = searchProvider;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            return project;
        }

        /// <summary>
        /// Limits the crawl to a single page with Levels 1 and MaxPages 1, and turns back on the
        /// frame and JavaScript links that the defaults ignore.
        /// </summary>
        public static ProjectModel InitializeOfflineSinglePage()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.OFFLINE;

            project.Levels = 1;
            project.MaxPages = 1;
            project.UserAgent = UserAgentType.Chrome;
            project.RemoveJavascript = true;
            project.ParseCss = true;
            project.ParseEmbeddedCss = true;
            project.IgnoreFrameLinks = false;
            project.IgnoreJavascriptLinks = false;
            return project;
        }

        /// <summary>
        /// Keeps the default level count and adds ad removal on top of the offline settings.
        /// </summary>
        public static ProjectModel InitializeOfflineStandardTwoLevels()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.OFFLINE;

            project.Levels = 2;
            project.RemoveAds = true;
            project.RemoveJavascript = true;
            project.ParseEmbeddedCss = true;
            project.ParseCss = true;
            return project;
        }

        /// <summary>
        /// Identical to the two-level preset except that Levels is 0.
        /// </summary>
        public static ProjectModel InitializeOfflineCompleteSite()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.OFFLINE;
            project.Levels = 0;
            project.RemoveAds = true;
            project.RemoveJavascript = true;
            project.ParseEmbeddedCss = true;
            project.ParseCss = true;
            return project;
        }

        /// <summary>
        /// The media presets start from the file-crawler settings, add
        /// TreatExternalLastLevelLinksAsInternal, and turn on one include flag each.
        /// </summary>
        public static ProjectModel InitializeFileCrawlerForMusic()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.DOWNLOADER;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            project.TreatExternalLastLevelLinksAsInternal = true;
            project.IncludeAudio = true;
            return project;
        }

        /// <summary>
        /// Also turns on photos and sets a minimum size of 300 by 300.
        /// </summary>
        public static ProjectModel InitializeFileCrawlerForImages()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.DOWNLOADER;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            project.MinimumHeight = 300;
            project.MinimumWidth = 300;
            project.TreatExternalLastLevelLinksAsInternal = true;
            project.IncludeImages = true;
            project.IncludePhotos = true;
            return project;
        }

        public static ProjectModel InitializeFileCrawlerForVideos()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.DOWNLOADER;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            project.TreatExternalLastLevelLinksAsInternal = true;
            project.IncludeVideos = true;
            return project;
        }

        public static ProjectModel InitializeFileCrawlerForDocuments()
        {
            var project = Create();
            project.ProjectType = SchemaProjectType.DOWNLOADER;
            project.FlatFolderStructure = true;
            project.UserAgent = UserAgentType.Chrome;
            project.TreatExternalLastLevelLinksAsInternal = true;
            project.IncludeDocuments = true;
            return project;
        }

        private static ProjectModel Create()
        {
            var projectModel = new ProjectModel();
            InitializeDefaults(projectModel);
            return projectModel;
        }

        /// <summary>
        /// Name must be assigned before TargetFolder, because the folder is built from it, e.g. the
        /// downloads folder combined with "Default Name".
        /// </summary>
        private static void InitializeDefaults(ProjectModel projectModel)
        {
            projectModel.IsNew = true;
            projectModel.Name = "Default Name";
            projectModel.TargetFolder = Path.Combine(WebripperConfiguration.Instance.DownloadsFolder, projectModel.Name);

            projectModel.Levels = 2;
            projectModel.MaxPages = 0;
            projectModel.SearchPhrase = string.Empty;
            // Most presets replace this with the Chrome user agent; the offline, mirror and
            // two-level presets keep it.
            projectModel.UserAgent = UserAgentType.NCollectorStudio1;


            projectModel.RemoveFrames = true;
            projectModel.HtmlTranslatorEnabled = true;
            projectModel.CssTranslatorEnabled = true;
            projectModel.IgnoreFrameLinks = true;
            projectModel.IgnoreJavascriptLinks = true;

        }

    }

}
