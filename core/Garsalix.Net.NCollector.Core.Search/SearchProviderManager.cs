using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Utils.Interfaces;

namespace Garsalix.Net.NCollector.Core.Search
{
    /// <summary>
    /// The search providers found in the configured SearchProviders folder.
    /// </summary>
    public class SearchProviderManager
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(SearchProviderManager));
        private static readonly SearchProviderManager _instance = new SearchProviderManager();

        private readonly object _lock = new object();
        private IList<SearchProvider> _providers;
        private string _loadedFolder;
        private DateTime _loadedFolderTime;

        private SearchProviderManager()
        {
        }

        /// <summary>
        /// The one manager of the program.
        /// </summary>
        public static SearchProviderManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Every readable *.xml provider file of the folder, by file name. The folder is read on
        /// first use and again whenever the folder setting names another folder or files were
        /// added to or removed from it; a file that can't be read is logged and left out, and a
        /// missing folder gives no providers.
        /// </summary>
        public IList<SearchProvider> Providers
        {
            get
            {
                lock (_lock)
                {
                    var folder = WebripperConfiguration.Instance.SearchProvidersFolder;
                    var folderTime = Directory.GetLastWriteTimeUtc(folder);
                    if (_providers == null || folder != _loadedFolder || folderTime != _loadedFolderTime)
                    {
                        _providers = Load(folder);
                        _loadedFolder = folder;
                        _loadedFolderTime = folderTime;
                    }
                    return _providers;
                }
            }
        }

        private static IList<SearchProvider> Load(string folder)
        {
            var providers = new List<SearchProvider>();
            if (!Directory.Exists(folder))
            {
                return providers;
            }
            foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    providers.Add(SearchProvider.Load(file));
                }
                catch (Exception ex)
                {
                    Log.ErrorMessage(string.Format("Unable to read search provider \"{0}\".", file), ex);
                }
            }
            return providers;
        }
    }
}
