using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using NCollectorStudio.ProjectSchema.v01;

namespace Garsalix.Net.NCollector.Core.Search
{
    /// <summary>
    /// A search engine read from a provider file: where to search, what to save and how deep to
    /// crawl from the results pages.
    /// </summary>
    public class SearchProvider
    {
        /// <summary>
        /// The placeholder in the search address, and the name of the project parameters that hold
        /// the queries.
        /// </summary>
        public const string SearchQueryParameter = "[SEARCHQUERY]";

        private string _searchUrl;
        private string _safeSearchParameter;
        private int _levels;

        private SearchProvider()
        {
        }

        /// <summary>
        /// The name shown to the user and stored in search projects.
        /// </summary>
        public string ProviderName { get; private set; }

        /// <summary>
        /// The extensions (".jpg" form) a search with this provider saves.
        /// </summary>
        public IList<string> Extensions { get; private set; }

        /// <summary>
        /// The smallest image width in pixels worth saving.
        /// </summary>
        public int MinWidth { get; private set; }

        /// <summary>
        /// The smallest image height in pixels worth saving.
        /// </summary>
        public int MinHeight { get; private set; }

        /// <summary>
        /// The smallest file size in kilobytes worth saving.
        /// </summary>
        public int MinSize { get; private set; }

        /// <summary>
        /// True when the provider file gives a safe-search parameter.
        /// </summary>
        public bool IsSafeModeSupported
        {
            get { return !string.IsNullOrEmpty(_safeSearchParameter); }
        }

        /// <summary>
        /// Reads a provider file. Throws when the file is not XML, lacks ProviderName or a search
        /// address with the placeholder, or holds a number that is not one.
        /// </summary>
        internal static SearchProvider Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var provider = new SearchProvider
            {
                ProviderName = ((string)root.Element("ProviderName") ?? string.Empty).Trim(),
                _searchUrl = ((string)root.Element("SearchUrl") ?? string.Empty).Trim(),
                _safeSearchParameter = ((string)root.Element("SafeSearchParameter") ?? string.Empty).Trim(),
                Extensions = root.Elements("Extensions").Elements("Extension").Select(e => e.Value.Trim()).ToList(),
                MinWidth = ReadNumber(root, "MinWidth"),
                MinHeight = ReadNumber(root, "MinHeight"),
                MinSize = ReadNumber(root, "MinSize"),
                _levels = ReadNumber(root, "Levels")
            };
            if (provider.ProviderName.Length == 0 || !provider._searchUrl.Contains(SearchQueryParameter))
            {
                throw new System.FormatException("A provider file needs a ProviderName and a SearchUrl holding " + SearchQueryParameter + ".");
            }
            return provider;
        }

        /// <summary>
        /// Turns the project's query parameters into start addresses (the safe-search parameter
        /// added when the project asks for it and the provider has one), sets the crawl depth, the
        /// provider's extensions when the project has none, and saves matching files linked from
        /// the last level too. Search projects hold no domain rules, so files from any host are kept.
        /// </summary>
        public void ConfigureProject(ProjectSchema project)
        {
            foreach (var parameter in project.GetParameters(SearchQueryParameter))
            {
                // A '+' in a phrase stands for a space, as in the project's name.
                var url = _searchUrl.Replace(SearchQueryParameter, HttpUtility.UrlEncode(parameter.Value.Replace('+', ' ').Trim()));
                if (project.SafeMode && IsSafeModeSupported)
                {
                    url += (url.Contains("?") ? "&" : "?") + _safeSearchParameter;
                }
                project.AddUrl(url);
            }
            if (_levels > 0)
            {
                project.LevelLimit = _levels;
            }
            if (!project.DownloaderOptions.HasExtensions())
            {
                foreach (var extension in Extensions)
                {
                    project.DownloaderOptions.AddExtension(extension, null);
                }
            }
            project.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions = true;
        }

        private static int ReadNumber(XElement root, string name)
        {
            var element = root.Element(name);
            return element == null ? 0 : int.Parse(element.Value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture);
        }
    }
}
