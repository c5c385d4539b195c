/*
 * Holds one download project's editable settings for a view that binds through Caliburn.Micro
 * change notifications and INotifyDataErrorInfo. It also converts those settings to and from the
 * ProjectSchema used for storage. CreateModelFromProject fills a new model through its property
 * setters, so loading runs the same validation, notifications and side effects as user edits.
 * CreateProjectfromModel reads the properties back into a fresh schema. Validating setters record
 * messages in one shared error dictionary that HasErrors and both GetErrors overloads read, while
 * checkbox-style properties such as IncludeImages or RemoveAds are computed from the Extensions
 * and Keywords collections rather than stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Search;
using NCollector.Configuration;
using NCollectorStudio.ProjectSchema.v01;
using DomainRestriction = NCollectorStudio.ProjectSchema.v01.DomainRestriction;
using KeywordFilter = NCollectorStudio.ProjectSchema.v01.KeywordFilter;
using ProjectParameter = NCollectorStudio.ProjectSchema.v01.ProjectParameter;

namespace NCollector.Model
{
    /// <summary>
    /// Each setter stores its value, runs any validation or side effect, then raises its change
    /// notification, so a bound view sees the new value together with any error already recorded
    /// for it.
    /// </summary>
    public class ProjectModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Extension entries keyed by Name; the Include* properties compare these names ordinally
        /// against configured groups, and CreateProjectfromModel writes each entry as a downloader
        /// extension.
        /// </summary>
        private readonly BindableCollection<ExtensionModel> _extensions = new BindableCollection<ExtensionModel>();
        private readonly BindableCollection<ProjectUrlModel> _urls = new BindableCollection<ProjectUrlModel>();
        private readonly BindableCollection<ProjectAllowedDomainModel> _domainRestrictions = new BindableCollection<ProjectAllowedDomainModel>();
        /// <summary>
        /// Keyword filters; RemoveAds, RemoveThumbs and PreventLogout read and write fixed filter
        /// sets inside this collection.
        /// </summary>
        private readonly BindableCollection<KeywordFilterModel> _keywords = new BindableCollection<KeywordFilterModel>();
        private readonly BindableCollection<HtmlFilterModel> _htmlFilters = new BindableCollection<HtmlFilterModel>();
        /// <summary>
        /// _levels and _maxPages use 0 for no limit: CreateProjectfromModel leaves the schema limit
        /// unassigned when either is 0.
        /// </summary>
        private int _levels;
        private int _maxPages;
        private int _maxDownloads;
        /// <summary>
        /// Starts true, so a new model counts as domain restricted until a loaded schema or the
        /// user changes it.
        /// </summary>
        private bool _isDomainRestricted = true;
        private bool _flatFolderStructure;
        private string _targetFolder;
        private string _name;
        private bool _removeFrames;
        private bool _removeJavascript;
        private bool _ignoreFrameLinks;
        private bool _ignoreJavascriptLinks;
        private bool _parseCss;
        private bool _parseRss;
        private bool _parseJavascript;
        private bool _parseEmbeddedCss;
        private bool _parseEmbeddedJavascript;
        /// <summary>
        /// Image dimension and size limits, with sizes in kilobytes; 0 in any of them means no
        /// bound, both in the max-below-min checks and when written to the schema as null.
        /// </summary>
        private int _minimumWidth;
        private int _maximumWidth;
        private int _minimumHeight;
        private int _maximumHeight;
        private int _maximumSize;
        private int _minimumSize;
        /// <summary>
        /// The chosen search provider; its setter also rewrites Extensions, the minimum image
        /// limits and the project name.
        /// </summary>
        private SearchProvider _selectedProvider;
        private string _searchPhrase;
        private bool _treatExternalLastLevelLinksAsInternal;
        private bool _previewMode;
        private bool _safeMode;
        private SchemaProjectType _projectType;
        private UserAgentType _userAgent;
        private bool _useInlineBrowser;

        /// <summary>
        /// Held as the enum here but saved as its Description text; see GetUserAgentTypeDescription
        /// and ConvertDescriptionToUserAgentType.
        /// </summary>
        [DisplayName("User Agent")]
        public UserAgentType UserAgent
        {
            get { return _userAgent; }
            set
            {
                _userAgent = value;
                NotifyOfPropertyChange(() => UserAgent);
            }
        }


        public bool PreviewMode
        {
            get { return _previewMode; }
            set
            {
                _previewMode = value;
                NotifyOfPropertyChange(() => PreviewMode);
            }
        }

        public bool SafeMode
        {
            get { return _safeMode; }
            set
            {
                _safeMode = value;
                NotifyOfPropertyChange(() => SafeMode);
            }
        }

        public bool IsDomainRestricted
        {
            get { return _isDomainRestricted; }
            set
            {
                _isDomainRestricted = value;
                NotifyOfPropertyChange(() => IsDomainRestricted);
                // IsNotDomainRestricted is computed from the same field, so it must be announced
                // here too or its binding would go stale.
                NotifyOfPropertyChange(() => IsNotDomainRestricted);
            }
        }
        /// <summary>
        /// Has no field of its own; setting it writes the inverse through IsDomainRestricted, which
        /// raises both notifications.
        /// </summary>
        public bool IsNotDomainRestricted
        {
            get { return !IsDomainRestricted; }
            set { IsDomainRestricted = !value; }
        }

        public bool RemoveAds
        {
            // True only when every filter of the ad set is in Keywords; if the user removed one of
            // them by hand, this reads as unchecked.
            get { return StaticKeywordFilters.AdFilters.All(e => Keywords.Contains(e)); }
            set
            {
                // Adds the missing ad filters or removes the present ones; see UpdateKeywords.
                UpdateKeywords(StaticKeywordFilters.AdFilters, value);
                NotifyOfPropertyChange(() => RemoveAds);
            }
        }

        public bool RemoveThumbs
        {
            // Same pattern as RemoveAds, over the thumbnail filter set.
            get { return StaticKeywordFilters.ThumbnailFilters.All(e => Keywords.Contains(e)); }
            set
            {
                UpdateKeywords(StaticKeywordFilters.ThumbnailFilters, value);
                NotifyOfPropertyChange(() => RemoveThumbs);
            }
        }

        public bool PreventLogout
        {
            // Same pattern as RemoveAds, over the logout prevention filter set.
            get { return StaticKeywordFilters.LogoutPreventionFilters.All(e => Keywords.Contains(e)); }
            set
            {
                UpdateKeywords(StaticKeywordFilters.LogoutPreventionFilters, value);
                NotifyOfPropertyChange(() => PreventLogout);
            }
        }

        /// <summary>
        /// For each filter in the set, checks whether any Keywords entry equals it, then adds it
        /// when add is true and none does, or removes it when add is false and one does. Filters
        /// already in the wanted state are left alone, so repeated calls add no duplicates.
        /// Example: with two of three ad filters present, add=true appends only the third.
        /// </summary>
        private void UpdateKeywords(IEnumerable<KeywordFilterModel> keywords, bool add)
        {
            foreach (var filter in keywords)
            {
                var exists = false;
                // Scans the whole list without stopping at a match; only whether any match exists
                // is used.
                foreach (var keyword in Keywords)
                {
                    if (keyword.Equals(filter))
                    {
                        exists = true;
                    }
                }
                if (add && !exists)
                {
                    Keywords.Add(filter);
                }
                else if (!add && exists)
                {
                    Keywords.Remove(filter);
                }
            }
        }

        public bool IncludePhotos
        {
            get
            {
                // Every extension of the configured photo group must appear among the Name values
                // in Extensions, compared ordinally and so case-sensitively; an empty group yields
                // true because All over no items is true.
                return WebripperConfiguration.Instance.PhotoExtensions.All(e => (Extensions.Select(model => model.Name)).Contains(e, StringComparer.Ordinal));
            }
            set
            {
                // Adding gives each new entry AllLevels = true; removing drops the entry whose
                // Name matches ordinally.
                UpdateExtensions(WebripperConfiguration.Instance.PhotoExtensions, value);
                NotifyOfPropertyChange(() => IncludePhotos);
            }
        }
        public bool IncludeImages
        {
            get
            {
                return WebripperConfiguration.Instance.ImageExtensions.All(e => (Extensions.Select(model => model.Name)).Contains(e, StringComparer.Ordinal));
            }
            set
            {
                UpdateExtensions(WebripperConfiguration.Instance.ImageExtensions, value);
                NotifyOfPropertyChange(() => IncludeImages);
            }
        }
        public bool IncludeVideos
        {
            get
            {
                return WebripperConfiguration.Instance.VideoExtensions.All(e => (Extensions.Select(model => model.Name)).Contains(e, StringComparer.Ordinal));
            }
            set
            {
                UpdateExtensions(WebripperConfiguration.Instance.VideoExtensions, value);
                NotifyOfPropertyChange(() => IncludeVideos);
            }
        }
        public bool IncludeDocuments
        {
            get
            {
                return WebripperConfiguration.Instance.DocumentExtensions.All(e => (Extensions.Select(model => model.Name)).Contains(e, StringComparer.Ordinal));
            }
            set
            {
                UpdateExtensions(WebripperConfiguration.Instance.DocumentExtensions, value);
                NotifyOfPropertyChange(() => IncludeDocuments);
            }
        }
        public bool IncludeAudio
        {
            get
            {
                return WebripperConfiguration.Instance.AudioExtensions.All(e => (Extensions.Select(model => model.Name)).Contains(e, StringComparer.Ordinal));
            }
            set
            {
                UpdateExtensions(WebripperConfiguration.Instance.AudioExtensions, value);
                NotifyOfPropertyChange(() => IncludeAudio);
            }
        }

        /// <summary>
        /// Joins the configured image group with semicolons for display; for example, items jpg and
        /// png give "jpg;png".
        /// </summary>
        public string ImageExtensions
        {
            get
            {
                return string.Join(";", WebripperConfiguration.Instance.ImageExtensions);
            }
        }
        public string PhotoExtensions
        {
            get
            {
                return string.Join(";", WebripperConfiguration.Instance.PhotoExtensions);
            }
        }
        public string VideoExtensions
        {
            get
            {
                return string.Join(";", WebripperConfiguration.Instance.VideoExtensions);
            }
        }
        public string DocumentExtensions
        {
            get
            {
                return string.Join(";", WebripperConfiguration.Instance.DocumentExtensions);
            }
        }
        public string AudioExtensions
        {
            get
            {
                return string.Join(";", WebripperConfiguration.Instance.AudioExtensions);
            }
        }

        /// <summary>
        /// Public helper behind the Include* setters. With add=true it appends an ExtensionModel
        /// with AllLevels set for each name not yet present, so existing entries keep their own
        /// level settings. With add=false it removes the first entry with that exact name. It
        /// raises no Include* notifications itself; the calling setter notifies only its own
        /// property.
        /// </summary>
        public void UpdateExtensions(IEnumerable<string> extensions, bool add)
        {
            if (add)
            {
                foreach (var extension in extensions)
                {
                    // Ordinal Equals, so "JPG" and "jpg" count as different extensions.
                    if (Extensions.FirstOrDefault(model => model.Name.Equals(extension, StringComparison.Ordinal)) == null)
                    {
                        Extensions.Add(new ExtensionModel { Name = extension, AllLevels = true });
                    }
                }
            }
            else
            {
                foreach (var extension in extensions)
                {
                    // Only the first entry carrying the name is removed for each listed extension.
                    var model = Extensions.FirstOrDefault(m => m.Name.Equals(extension, StringComparison.Ordinal));
                    if (model != null)
                    {
                        Extensions.Remove(model);
                    }
                }
            }
        }

        public bool FlatFolderStructure
        {
            get
            {
                return _flatFolderStructure;
            }
            set
            {
                _flatFolderStructure = value;
                NotifyOfPropertyChange(() => FlatFolderStructure);
            }
        }
        /// <summary>
        /// Always stores the value and notifies, even when it is invalid; only a name that passes
        /// IsNameValid also renames the last segment of a non-empty target folder.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;

                // IsNameValid also records or clears the Name error as a side effect.
                if (IsNameValid(value))
                {
                    if (!string.IsNullOrEmpty(_targetFolder))
                    {
                        // Automatically update target folder with new name
                        var newFolder = string.Empty;
                        // Keeps every segment but the last and appends the new name. Example with
                        // '\' as separator: target C:\Downloads\Old and name New give
                        // C:\Downloads\New; a trailing separator, as in C:\Downloads\, leaves an
                        // empty last part, so the result is C:\Downloads\New as well.
                        var parts = TargetFolder.Split(Path.DirectorySeparatorChar);
                        for (var i = 0; i < parts.Length - 1; i++)
                        {
                            newFolder += parts[i] + Path.DirectorySeparatorChar;
                        }
                        newFolder = newFolder + _name;
                        // Assigned through the property so the new folder is validated and
                        // announced.
                        TargetFolder = newFolder;
                    }
                }
                NotifyOfPropertyChange(() => Name);
            }
        }

        private bool _htmlTranslatorEnabled;
        /// <summary>
        /// The four translator flags map one-to-one to TranslatorOptions Html, Css, Rss and
        /// Javascript Translate in the schema.
        /// </summary>
        public bool HtmlTranslatorEnabled
        {
            get { return _htmlTranslatorEnabled; }
            set
            {
                _htmlTranslatorEnabled = value;
                NotifyOfPropertyChange(() => HtmlTranslatorEnabled);
            }
        }

        private bool _cssTranslatorEnabled;

        public bool CssTranslatorEnabled
        {
            get { return _cssTranslatorEnabled; }
            set
            {
                _cssTranslatorEnabled = value;
                NotifyOfPropertyChange(() => CssTranslatorEnabled);
            }
        }

        private bool _rssTranslatorEnabled;

        public bool RssTranslatorEnabled
        {
            get { return _rssTranslatorEnabled; }
            set
            {
                _rssTranslatorEnabled = value;
                NotifyOfPropertyChange(() => RssTranslatorEnabled);
            }
        }

        private bool _javascriptTranslatorEnabled;

        public bool JavascriptTranslatorEnabled
        {
            get { return _javascriptTranslatorEnabled; }
            set
            {
                _javascriptTranslatorEnabled = value;
                NotifyOfPropertyChange(() => JavascriptTranslatorEnabled);
            }
        }
        /// <summary>
        /// RemoveFrames and RemoveJavascript map to the schema's HTML translator options, while
        /// IgnoreFrameLinks and IgnoreJavascriptLinks map to its HTML parser options, the latter
        /// saved as IgnoreScriptLinks.
        /// </summary>
        public bool RemoveFrames
        {
            get
            {
                return _removeFrames;
            }
            set
            {
                _removeFrames = value;
                NotifyOfPropertyChange(() => RemoveFrames);
            }
        }
        public bool RemoveJavascript
        {
            get
            {
                return _removeJavascript;
            }
            set
            {
                _removeJavascript = value;
                NotifyOfPropertyChange(() => RemoveJavascript);
            }
        }
        public bool IgnoreFrameLinks
        {
            get
            {
                return _ignoreFrameLinks;
            }
            set
            {
                _ignoreFrameLinks = value;
                NotifyOfPropertyChange(() => IgnoreFrameLinks);
            }
        }
        public bool IgnoreJavascriptLinks
        {
            get
            {
                return _ignoreJavascriptLinks;
            }
            set
            {
                _ignoreJavascriptLinks = value;
                NotifyOfPropertyChange(() => IgnoreJavascriptLinks);
            }
        }
        /// <summary>
        /// The Parse* flags map to ParserOptions: Css, Rss and Javascript to their own parsers, and
        /// the two Embedded flags to the HTML parser.
        /// </summary>
        public bool ParseCss
        {
            get
            {
                return _parseCss;
            }
            set
            {
                _parseCss = value;
                NotifyOfPropertyChange(() => ParseCss);
            }
        }
        public bool ParseRss
        {
            get { return _parseRss; }
            set
            {
                _parseRss = value;
                NotifyOfPropertyChange(() => ParseRss);
            }
        }
        public bool ParseJavascript
        {
            get
            {
                return _parseJavascript;
            }
            set
            {
                _parseJavascript = value;
                NotifyOfPropertyChange(() => ParseJavascript);
            }
        }
        public bool ParseEmbeddedCss
        {
            get
            {
                return _parseEmbeddedCss;
            }
            set
            {
                _parseEmbeddedCss = value;
                NotifyOfPropertyChange(() => ParseEmbeddedCss);
            }
        }
        public bool ParseEmbeddedJavascript
        {
            get
            {
                return _parseEmbeddedJavascript;
            }
            set
            {
                _parseEmbeddedJavascript = value;
                NotifyOfPropertyChange(() => ParseEmbeddedJavascript);
            }
        }
        /// <summary>
        /// Plain auto-property with no change notification; neither conversion method reads or
        /// writes it.
        /// </summary>
        public ImageRestriction SelectedImageRestriction { get; set; }
        /// <summary>
        /// Saved as DownloaderOptions.IgnoreLevelLimitForMatchingExtensions, and loaded back from
        /// it only for Simple projects.
        /// </summary>
        public bool TreatExternalLastLevelLinksAsInternal
        {
            get
            {
                return _treatExternalLastLevelLinksAsInternal;
            }
            set
            {
                _treatExternalLastLevelLinksAsInternal = value;
                NotifyOfPropertyChange(() => TreatExternalLastLevelLinksAsInternal);
            }
        }

        /// <summary>
        /// Stores the value even when it is invalid; IsTargetFolderValid records or clears the
        /// folder error before the notification, so the view sees the error when it refreshes.
        /// </summary>
        public string TargetFolder
        {
            get
            {
                return _targetFolder;
            }
            set
            {
                _targetFolder = value;
                IsTargetFolderValid(value);
                NotifyOfPropertyChange(() => TargetFolder);
            }
        }

        #region General Settings
        /// <summary>
        /// Changing the type while no URLs exist resets Levels to 2 and MaxPages to 0, meaning no
        /// page limit; assigning the current type does nothing, and with URLs present the limits
        /// stay as they are.
        /// </summary>
        public SchemaProjectType ProjectType
        {
            get { return _projectType; }
            set
            {
                if (value != _projectType)
                {
                    _projectType = value;
                    if (_urls.Count == 0)
                    {
                        Levels = 2;
                        MaxPages = 0;
                    }
                }
            }
        }
        /// <summary>
        /// The constructor's CollectionChanged handler on this collection keeps
        /// ContainsMultipleUrls announced.
        /// </summary>
        public ObservableCollection<ProjectUrlModel> Urls
        {
            get { return _urls; }
        }
        public ObservableCollection<ProjectAllowedDomainModel> DomainRestrictions
        {
            get { return _domainRestrictions; }
        }
        /// <summary>
        /// True for two or more URLs.
        /// </summary>
        public bool ContainsMultipleUrls
        {
            get { return _urls.Count > 1; }
        }
        public int Levels
        {
            get { return _levels; }
            set
            {
                _levels = value;
                NotifyOfPropertyChange(() => Levels);
            }
        }
        public int MaxPages
        {
            get { return _maxPages; }
            set
            {
                _maxPages = value;
                NotifyOfPropertyChange(() => MaxPages);
            }
        }
        /// <summary>
        /// Fixed and Dynamic are the search project types; CreateProjectfromModel uses the schema's
        /// own IsSearch to choose between writing search parameters and writing URLs and filters.
        /// </summary>
        public bool IsSearch()
        {
            return ProjectType == SchemaProjectType.Fixed || ProjectType == SchemaProjectType.Dynamic;
        }
        public int MaxDownloads
        {
            get { return _maxDownloads; }
            set
            {
                _maxDownloads = value;
                NotifyOfPropertyChange(() => MaxDownloads);
            }
        }
        public bool UseInlineBrowser
        {
            get { return _useInlineBrowser; }
            set
            {
                _useInlineBrowser = value;
                NotifyOfPropertyChange(() => UseInlineBrowser);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; saved as
        /// DownloaderOptions.UseRobotsTxt.
        /// </summary>
        public bool UseRobots { get; set; }
        #endregion

        #region Keywords
        public ObservableCollection<KeywordFilterModel> Keywords { get { return _keywords; } }
        #endregion
        #region HTML Filters
        public ObservableCollection<HtmlFilterModel> HtmlFilters { get { return _htmlFilters; } }
        #endregion

        #region File Extensions
        public ObservableCollection<ExtensionModel> Extensions { get { return _extensions; } }
        /// <summary>
        /// Skips a model the list already Contains, then announces all five Include* properties,
        /// because the added name may complete any group.
        /// </summary>
        public void AddExtension(ExtensionModel model)
        {
            if (!Extensions.Contains(model))
            {
                Extensions.Add(model);
                NotifyOfPropertyChange(() => IncludeAudio);
                NotifyOfPropertyChange(() => IncludeDocuments);
                NotifyOfPropertyChange(() => IncludeImages);
                NotifyOfPropertyChange(() => IncludePhotos);
                NotifyOfPropertyChange(() => IncludeVideos);
            }
        }
        /// <summary>
        /// Announces all five Include* properties, since removing one name can break any group that
        /// listed it.
        /// </summary>
        public void RemoveExtension(ExtensionModel model)
        {
            if (Extensions.Contains(model))
            {
                Extensions.Remove(model);
                NotifyOfPropertyChange(() => IncludeAudio);
                NotifyOfPropertyChange(() => IncludeDocuments);
                NotifyOfPropertyChange(() => IncludeImages);
                NotifyOfPropertyChange(() => IncludePhotos);
                NotifyOfPropertyChange(() => IncludeVideos);
            }
        }
        #endregion

        #region Size Restrictions
        /// <summary>
        /// Kilobytes, converted from and to bytes by the serialization methods. Each size or
        /// dimension setter reruns the check for its pair, so correcting either bound clears the
        /// error on both.
        /// </summary>
        public int MinimumSize
        {
            get
            {
                return _minimumSize;
            }
            set
            {
                _minimumSize = value;
                // Runs before the notification so the error state is current when the view rereads
                // the property.
                IsSizeValid();
                NotifyOfPropertyChange(() => MinimumSize);
            }
        }
        public int MaximumSize
        {
            get
            {
                return _maximumSize;
            }
            set
            {
                _maximumSize = value;
                IsSizeValid();
                NotifyOfPropertyChange(() => MaximumSize);
            }
        }
        public int MinimumWidth
        {
            get
            {
                return _minimumWidth;
            }
            set
            {
                _minimumWidth = value;
                IsWidthValid();
                NotifyOfPropertyChange(() => MinimumWidth);
            }
        }
        public int MaximumWidth
        {
            get
            {
                return _maximumWidth;
            }
            set
            {
                _maximumWidth = value;
                IsWidthValid();
                NotifyOfPropertyChange(() => MaximumWidth);
            }
        }
        public int MinimumHeight
        {
            get
            {
                return _minimumHeight;
            }
            set
            {
                _minimumHeight = value;
                IsHeightValid();
                NotifyOfPropertyChange(() => MinimumHeight);
            }
        }
        public int MaximumHeight
        {
            get
            {
                return _maximumHeight;
            }
            set
            {
                _maximumHeight = value;
                IsHeightValid();
                NotifyOfPropertyChange(() => MaximumHeight);
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// Order matters: the extension list and minimum limits are replaced first, then views are
        /// notified, then the name is rebuilt, which can also move the target folder. Setting null
        /// leaves extensions, limits and name untouched.
        /// </summary>
        public SearchProvider SelectedProvider
        {
            get
            {
                return _selectedProvider;
            }
            set
            {
                _selectedProvider = value;
                SetProviderExtensionsOnProjectModel();
                SetProviderRestrictionsOnProjectModel();
                NotifyOfPropertyChange(() => SelectedProvider);
                // IsSafeModeSupported is read from the provider, so it changes whenever the
                // provider does.
                NotifyOfPropertyChange(() => IsSafeModeSupported);
                UpdateNameAndTargetFolder();
            }
        }
        /// <summary>
        /// Reads SelectedProvider directly, so a provider must be set before this is read.
        /// </summary>
        public bool IsSafeModeSupported
        {
            get { return SelectedProvider.IsSafeModeSupported; }
        }
        public string SearchPhrase
        {
            get
            {
                return _searchPhrase;
            }
            // The name follows the phrase only when every line passes validation; an invalid
            // phrase is still stored and shown.
            set
            {
                _searchPhrase = value;
                if (IsSearchPhraseValid(value))
                {
                    UpdateNameAndTargetFolder();
                }
                NotifyOfPropertyChange(() => SearchPhrase);
            }
        }
        /// <summary>
        /// Builds the name from the provider name, a hyphen, then the phrase with '+' shown as a
        /// space. For a multi-line phrase each line break becomes '_' and the result is cut to 40
        /// characters, the limit of the name rule. Example: provider Pics with "red+cars" gives
        /// "Pics-red cars"; lines "cats" and "dogs" give "Pics-cats_dogs". A single-line result is
        /// not shortened here; a name over 40 characters fails IsNameValid and leaves the target
        /// folder as it is.
        /// </summary>
        private void UpdateNameAndTargetFolder()
        {
            if (SearchPhrase != null && SelectedProvider != null)
            {
                if (SearchPhrase.Contains(Environment.NewLine))
                {
                    string name = SelectedProvider.ProviderName + "-" +
                        (_searchPhrase.Replace(Environment.NewLine, "_")).Replace('+', ' ');
                    if (name.Length > 40)
                        name = name.Substring(0, 40);
                    // Goes through the Name setter, so validation and the target folder rename run
                    // as well.
                    Name = name;
                }
                else
                {
                    Name = SelectedProvider.ProviderName + "-" + _searchPhrase.Replace('+', ' ');
                }
            }
        }
        /// <summary>
        /// Replaces rather than merges: every existing extension, including ones added by the user,
        /// is cleared before the provider's list is added with AllLevels set.
        /// </summary>
        private void SetProviderExtensionsOnProjectModel()
        {
            if (_selectedProvider != null)
            {
                Extensions.Clear();
                foreach (var extension in _selectedProvider.Extensions)
                {
                    Extensions.Add(new ExtensionModel() { Name = extension, AllLevels = true });
                }
            }
        }
        /// <summary>
        /// Only minimums are copied, and maximums keep their values; each assignment reruns the
        /// check for its pair.
        /// </summary>
        private void SetProviderRestrictionsOnProjectModel()
        {
            if (_selectedProvider != null)
            {
                MinimumWidth = _selectedProvider.MinWidth;
                MinimumHeight = _selectedProvider.MinHeight;
                MinimumSize = _selectedProvider.MinSize;
            }
        }
        #endregion

        #region Project serialization/deserialization
        /// <summary>
        /// Builds a model by assigning its properties, so validation and side effects run as they
        /// do for user edits. Search settings come first: assigning SelectedProvider replaces
        /// Extensions, sets minimum limits and rebuilds Name. The later assignments from the schema
        /// (dimension limits, Name, TargetFolder) then overwrite those provider defaults. URLs,
        /// domain restrictions, keywords and HTML filters are appended to the new model's empty
        /// collections.
        /// </summary>
        public static ProjectModel CreateModelFromProject(ProjectSchema projectSchema)
        {
            var model = new ProjectModel();
            model.ProjectType = projectSchema.ProjectType;
            if (projectSchema.IsSearch())
            {
                var searchPhrase = string.Empty;
                // Joins all search query parameters into one phrase, one per line; values cats and
                // dogs give "cats" + Environment.NewLine + "dogs", and no parameters leave an
                // empty phrase.
                foreach (ProjectParameter parameter in projectSchema.GetParameters(SearchProvider.SearchQueryParameter))
                {
                    if (searchPhrase.Length > 0)
                    {
                        searchPhrase += Environment.NewLine + parameter.Value;
                    }
                    else
                    {
                        searchPhrase = searchPhrase + parameter.Value;
                    }
                }
                // The phrase is set before the provider so that assigning the provider can build
                // the name from it.
                model.SearchPhrase = searchPhrase;
                // Matched by exact provider name; if none matches, SelectedProvider becomes null
                // and its side effects are skipped.
                model.SelectedProvider = SearchProviderManager.Instance.Providers.FirstOrDefault(provider => provider.ProviderName == projectSchema.ProviderName);
            }
            else
            {
                // Only Simple projects load their extension list and the level-limit flag; other
                // non-search types keep Extensions empty.
                if (projectSchema.ProjectType == SchemaProjectType.Simple)
                {
                    model.TreatExternalLastLevelLinksAsInternal = projectSchema.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions;
                    if (projectSchema.DownloaderOptions.HasExtensions())
                    {
                        foreach (var projectExtension in projectSchema.DownloaderOptions.Extensions)
                        {
                            // Loaded entries keep the level expression text they were saved with.
                            model.Extensions.Add(new ExtensionModel()
                            {
                                Name = projectExtension.Name,
                                LevelExpression = projectExtension.Level.OriginalInput
                            });
                        }
                    }
                }
            }
            // Missing dimension values load as 0, the model's marker for no bound.
            if (projectSchema.DownloaderOptions.ImageDimensionRestriction != null)
            {
                model.MaximumWidth = projectSchema.DownloaderOptions.ImageDimensionRestriction.MaximumWidth.GetValueOrDefault(0);
                model.MinimumWidth = projectSchema.DownloaderOptions.ImageDimensionRestriction.MinimumWidth.GetValueOrDefault(0);
                model.MinimumHeight = projectSchema.DownloaderOptions.ImageDimensionRestriction.MinimumHeight.GetValueOrDefault(0);
                model.MaximumHeight = projectSchema.DownloaderOptions.ImageDimensionRestriction.MaximumHeight.GetValueOrDefault(0);
            }
            if (projectSchema.DownloaderOptions.SizeRestriction != null)
            {
                if (projectSchema.DownloaderOptions.SizeRestriction.MinimumBytes != null)
                {
                    // Bytes to kilobytes with Math.Round, which rounds halves to even: 1536 bytes
                    // give 2, 2560 bytes also give 2, and 1000 bytes give 1. Convert.ToInt32
                    // throws OverflowException if the kilobyte count exceeds the int range.
                    model.MinimumSize = Convert.ToInt32(Math.Round((double)projectSchema.DownloaderOptions.SizeRestriction.MinimumBytes.Value / 1024));
                }
                if (projectSchema.DownloaderOptions.SizeRestriction.MaximumBytes != null)
                {
                    model.MaximumSize = Convert.ToInt32(Math.Round((double)projectSchema.DownloaderOptions.SizeRestriction.MaximumBytes.Value / 1024));
                }
            }
            model.FlatFolderStructure = projectSchema.DownloaderOptions.FlatFolderStructure;
            model.MaxDownloads = projectSchema.DownloadLimit.GetValueOrDefault(0);
            model.UseInlineBrowser = projectSchema.DownloaderOptions.UseInlineBrowserDownloader;

            model.UseRobots = projectSchema.DownloaderOptions.UseRobotsTxt;
            model.Levels = projectSchema.LevelLimit.GetValueOrDefault(0);
            model.MaxPages = projectSchema.PageLimit.GetValueOrDefault(0);
            // Assigned after the search branch, so the saved name replaces the one built from
            // provider and phrase; the target folder is still unset here, so the Name setter's
            // folder rename does not run, and the next line sets the saved folder exactly.
            model.Name = projectSchema.Name;
            model.TargetFolder = projectSchema.TargetFolder;
            model.ParseCss = projectSchema.ParserOptions.Css.Parse;
            model.ParseJavascript = projectSchema.ParserOptions.Javascript.Parse;
            model.ParseRss = projectSchema.ParserOptions.Rss.Parse;
            model.ParseEmbeddedCss = projectSchema.ParserOptions.Html.ParseEmbeddedCss;
            model.ParseEmbeddedJavascript = projectSchema.ParserOptions.Html.ParseEmbeddedJavascript;
            model.IgnoreFrameLinks = projectSchema.ParserOptions.Html.IgnoreFrameLinks;
            model.IgnoreJavascriptLinks = projectSchema.ParserOptions.Html.IgnoreScriptLinks;
            model.RemoveFrames = projectSchema.TranslatorOptions.Html.RemoveFrames;
            model.RemoveJavascript = projectSchema.TranslatorOptions.Html.RemoveJavascript;

            model.HtmlTranslatorEnabled = projectSchema.TranslatorOptions.Html.Translate;
            model.JavascriptTranslatorEnabled = projectSchema.TranslatorOptions.Javascript.Translate;
            model.CssTranslatorEnabled = projectSchema.TranslatorOptions.Css.Translate;
            model.RssTranslatorEnabled = projectSchema.TranslatorOptions.Rss.Translate;
            // Unknown or missing descriptions fall back to the default agent; see
            // ConvertDescriptionToUserAgentType.
            model.UserAgent = ConvertDescriptionToUserAgentType(projectSchema.UserAgent);
            model.PreviewMode = projectSchema.PreviewMode;
            model.SafeMode = projectSchema.SafeMode;
            // Cookie authentication takes precedence when a URL carries both kinds; a URL with
            // neither keeps whatever mode the ProjectUrlModel constructor set.
            foreach (var projUrl in projectSchema.Urls)
            {
                var newUrl = new ProjectUrlModel(projUrl.Url);
                if (projUrl.CookieAuthentication != null)
                {
                    newUrl.CookieString = projUrl.CookieAuthentication.CookieString;
                    newUrl.AuthenticationMode = AuthenticationType.CookieAuthentication;
                }
                else if (projUrl.HttpAuthentication != null)
                {
                    newUrl.Username = projUrl.HttpAuthentication.UserName;
                    newUrl.Password = projUrl.HttpAuthentication.Password;
                    newUrl.AuthenticationMode = AuthenticationType.HttpAuthentication;
                }
                model.Urls.Add(newUrl);
            }
            // Restriction entries are copied only when the schema reports a domain restriction.
            model.IsDomainRestricted = projectSchema.IsDomainRestricted();
            if (projectSchema.IsDomainRestricted())
            {
                foreach (var restriction in projectSchema.DomainRestrictions)
                {
                    var restrictionModel = new ProjectAllowedDomainModel();
                    restrictionModel.UriExpression = restriction.UriExpression;
                    restrictionModel.EnabledForEmbedded = restriction.EnabledForEmbedded;
                    restrictionModel.IncludeExclude = restriction.IncludeExclude;
                    restrictionModel.LevelExpression = restriction.Level.OriginalInput;
                    model.DomainRestrictions.Add(restrictionModel);
                }
            }
            // A keyword or HTML filter whose level expression is empty is marked AllLevels.
            if (projectSchema.HasKeywords())
            {
                foreach (var keyword in projectSchema.KeywordFilters)
                {
                    model.Keywords.Add(new KeywordFilterModel()
                    {
                        Keyword = keyword.Keyword,
                        Type = keyword.IncludeExclude,
                        UrlFragmentType = keyword.UrlFragment,
                        UrlFilterType = keyword.FilterMode,
                        LevelExpression = keyword.LevelRange.OriginalInput,
                        AllLevels = string.IsNullOrEmpty(keyword.LevelRange.OriginalInput)
                    });
                }
            }
            if (projectSchema.HasHtmlFilters())
            {
                foreach (var filter in projectSchema.HtmlFilters)
                {
                    model.HtmlFilters.Add(new HtmlFilterModel()
                    {
                        XPath = filter.XPath,
                        LevelExpression = filter.LevelRange.OriginalInput,
                        AllLevels = string.IsNullOrEmpty(filter.LevelRange.OriginalInput),
                        EnabledFor = filter.EnabledFor
                    });
                }
            }

            return model;
        }
        /// <summary>
        /// Returns the enum member's Description attribute text, or the member name when it has no
        /// description or an empty one; this string is what the project saves as its user agent.
        /// </summary>
        private static string GetUserAgentTypeDescription(UserAgentType value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribs = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attribs.Length == 0 || string.IsNullOrEmpty(attribs[0].Description))
            {
                return value.ToString();
            }
            return attribs[0].Description;
        }
        /// <summary>
        /// Reverse of GetUserAgentTypeDescription: scans the enum's public fields for one whose
        /// first Description matches exactly by ordinal comparison, then parses that member's name.
        /// Only Description text is matched, not member names, and anything unmatched, null
        /// included, yields NCollectorStudio1.
        /// </summary>
        private static UserAgentType ConvertDescriptionToUserAgentType(string description)
        {
            var type = typeof(UserAgentType);
            foreach (var mInfo in type.GetFields())
            {
                //get the value of the Description Attribute
                var attribs =
                    (DescriptionAttribute[])mInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                //test the value
                if (attribs.Length > 0 && attribs[0].Description.Equals(description, StringComparison.Ordinal))
                {
                    // parse the enum
                    return (UserAgentType)Enum.Parse(type, mInfo.Name);
                }
            }

            return UserAgentType.NCollectorStudio1;
        }

        /// <summary>
        /// Writes every model setting into a new ProjectSchema, leaving zero-valued limits unset or
        /// passing them as null. Search projects save their phrase lines as query parameters and
        /// let the provider configure the schema. URLs, keyword filters and HTML filters are
        /// written only for other project types. Domain restrictions are written only while
        /// IsDomainRestricted is true, so turning it off drops the list from the saved project but
        /// not from the model.
        /// </summary>
        public static ProjectSchema CreateProjectfromModel(ProjectModel model)
        {
            var projectSchema = new ProjectSchema();
            projectSchema.ProjectType = model.ProjectType;
            projectSchema.Name = model.Name;
            projectSchema.TargetFolder = model.TargetFolder;
            projectSchema.DownloaderOptions.FlatFolderStructure = model.FlatFolderStructure;
            projectSchema.DownloadLimit = model.MaxDownloads;
            projectSchema.PreviewMode = model.PreviewMode;
            projectSchema.SafeMode = model.SafeMode;

            long? minimumSize = null;
            long? maximumSize = null;
            if (model.MinimumSize != 0)
            {
                // Kilobytes to bytes in long arithmetic, so large values do not overflow int; 2 KB
                // becomes 2048.
                minimumSize = model.MinimumSize * 1024L;
            }
            if (model.MaximumSize != 0)
            {
                maximumSize = model.MaximumSize * 1024L;
            }
            projectSchema.SetSizeRestriction(minimumSize, maximumSize);

            int? minimumWidth = null;
            int? minimumHeight = null;
            int? maximumHeight = null;
            int? maximumWidth = null;
            if (model.MinimumHeight != 0)
            {
                minimumHeight = model.MinimumHeight;
            }
            if (model.MinimumWidth != 0)
            {
                minimumWidth = model.MinimumWidth;
            }
            if (model.MaximumHeight != 0)
            {
                maximumHeight = model.MaximumHeight;
            }
            if (model.MaximumWidth != 0)
            {
                maximumWidth = model.MaximumWidth;
            }

            // Zero dimensions are passed as null, so an unset bound is absent rather than stored
            // as 0.
            projectSchema.SetImageDimensionRestriction(minimumWidth, minimumHeight, maximumWidth, maximumHeight);

            projectSchema.DownloaderOptions.UseInlineBrowserDownloader = model.UseInlineBrowser;

            // Levels and MaxPages of 0 leave the schema limits unassigned.
            if (model.Levels != 0)
                projectSchema.LevelLimit = model.Levels;
            if (model.MaxPages != 0)
                projectSchema.PageLimit = model.MaxPages;

            projectSchema.DownloaderOptions.UseRobotsTxt = model.UseRobots;

            projectSchema.ParserOptions.Css.Parse = model.ParseCss;
            projectSchema.ParserOptions.Javascript.Parse = model.ParseJavascript;
            projectSchema.ParserOptions.Rss.Parse = model.ParseRss;
            projectSchema.UserAgent = GetUserAgentTypeDescription(model.UserAgent);

            projectSchema.ParserOptions.Html.ParseEmbeddedCss = model.ParseEmbeddedCss;
            projectSchema.ParserOptions.Html.ParseEmbeddedJavascript = model.ParseEmbeddedJavascript;
            projectSchema.ParserOptions.Html.IgnoreFrameLinks = model.IgnoreFrameLinks;
            projectSchema.ParserOptions.Html.IgnoreScriptLinks = model.IgnoreJavascriptLinks;
            projectSchema.TranslatorOptions.Html.RemoveFrames = model.RemoveFrames;
            projectSchema.TranslatorOptions.Html.RemoveJavascript = model.RemoveJavascript;

            projectSchema.TranslatorOptions.Html.Translate = model.HtmlTranslatorEnabled;
            projectSchema.TranslatorOptions.Css.Translate = model.CssTranslatorEnabled;
            projectSchema.TranslatorOptions.Rss.Translate = model.RssTranslatorEnabled;
            projectSchema.TranslatorOptions.Javascript.Translate = model.JavascriptTranslatorEnabled;

            projectSchema.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions = model.TreatExternalLastLevelLinksAsInternal;
            // All extensions are written for every project type, each with its own level
            // expression.
            foreach (var extension in model.Extensions)
            {
                projectSchema.DownloaderOptions.AddExtension(extension.Name, extension.LevelExpression);
            }

            if (model.IsDomainRestricted)
            {
                foreach (var restriction in model.DomainRestrictions)
                {
                    var domainRestriction = new DomainRestriction(restriction.UriExpression);
                    domainRestriction.EnabledForEmbedded = restriction.EnabledForEmbedded;
                    domainRestriction.IncludeExclude = restriction.IncludeExclude;
                    domainRestriction.Level = LevelRange.Parse(restriction.LevelExpression);
                    projectSchema.AddDomainRestriction(domainRestriction);
                }
            }

            if (projectSchema.IsSearch())
            {
                // One query parameter per non-empty line, with blank lines between phrases
                // dropped; for search projects both SearchPhrase and SelectedProvider must be
                // non-null here.
                var phrases = model.SearchPhrase.Split(new[] { Environment.NewLine },
                                                       StringSplitOptions.RemoveEmptyEntries);
                foreach (var phrase in phrases)
                {
                    projectSchema.AddParameter(SearchProvider.SearchQueryParameter, phrase);
                }
                projectSchema.ProviderName = model.SelectedProvider.ProviderName;
                // The provider configures the schema last, after every generic setting above has
                // been written.
                model.SelectedProvider.ConfigureProject(projectSchema);
            }
            else
            {
                foreach (var url in model.Urls)
                {
                    // A URL whose mode is none of the three checked here is not written.
                    if (url.AuthenticationMode == AuthenticationType.NoAuthentication)
                    {
                        projectSchema.AddUrl(url.Url);
                    }
                    else if (url.AuthenticationMode == AuthenticationType.CookieAuthentication)
                    {
                        projectSchema.AddUrl(url.Url, new CookieAuthentication(url.CookieString));
                    }
                    else if (url.AuthenticationMode == AuthenticationType.HttpAuthentication)
                    {
                        projectSchema.AddUrl(url.Url, new HttpAuthentication(url.Username, url.Password));
                    }
                }
                // Each filter's level expression text is parsed into a LevelRange.
                foreach (var filter in model.Keywords)
                {
                    projectSchema.AddKeywordFilter(new KeywordFilter()
                    {
                        IncludeExclude = filter.Type,
                        FilterMode = filter.UrlFilterType,
                        Keyword = filter.Keyword,
                        UrlFragment = filter.UrlFragmentType,
                        LevelRange = LevelRange.Parse(filter.LevelExpression)
                    });
                }
                foreach (var filter in model.HtmlFilters)
                {
                    projectSchema.AddHtmlFilter(new HtmlFilter(filter.XPath, filter.LevelExpression, filter.EnabledFor));
                }
            }

            return projectSchema;
        }

        #endregion

        #region Validation
        /// <summary>
        /// Maps property names to their current messages; a key exists only while its list is
        /// non-empty, which is what HasErrors counts.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Names are 1 to 40 word characters, spaces, hyphens or parentheses.
        /// </summary>
        private static readonly Regex _nameRegex = new Regex(@"^[\(\)\w -]{1,40}$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Each search line is 1 to 40 word characters, spaces, plus or minus signs; '+' is shown
        /// as a space when the name is built.
        /// </summary>
        private static readonly Regex _searchPhraseRegex = new Regex(@"^[\w +-]{1,40}$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Subscribes to Urls so ContainsMultipleUrls is announced again as URLs are added or
        /// removed.
        /// </summary>
        public ProjectModel()
        {
            Urls.CollectionChanged += Urls_CollectionChanged;
        }
        /// <summary>
        /// Only Add and Remove actions trigger the notification; Reset, Replace and Move do not.
        /// </summary>
        private void Urls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove)
            {
                NotifyOfPropertyChange(() => ContainsMultipleUrls);
            }
        }
        private const string NAME_ERROR = "The name can only contain alpha numerical characters and be maximum 40 characters long.";
        private const string SEARCH_ERROR = "The search phrase can only contain alpha numerical characters and be maximum 40 characters long.";
        private const string TARGETFOLDER_ERROR = "The specified target folder is not a valid folder.";
        private const string TARGETFOLDEREXISTS_ERROR = "The specified target folder already exist. To prevent loss of existing files, please provide a non-existing target folder.";
        private const string MAXHEIGHT_LOWERTHANMIN = "The maximum height cannot be lower than the miminum height.";
        private const string MAXWIDTH_LOWERTHANMIN = "The maximum width cannot be lower than the minimum width.";
        private const string MAXSIZE_LOWERTHANMIN = "The maximum size cannot be lower than the minimum size.";

        /// <summary>
        /// Ignores a message already listed for the property. Errors go to the front and warnings
        /// to the end, so the first message shown for a property is an error whenever one exists.
        /// ErrorsChanged fires only when the list actually changes.
        /// </summary>
        public void AddError(string propertyName, string error, bool isWarning)
        {
            if (!_errors.ContainsKey(propertyName))
                _errors[propertyName] = new List<string>();

            if (!_errors[propertyName].Contains(error))
            {
                if (isWarning)
                    _errors[propertyName].Add(error);
                else
                    _errors[propertyName].Insert(0, error);
                RaiseErrorsChanged(propertyName);
            }
        }
        /// <summary>
        /// Drops the property's key once its last message is gone, so HasErrors becomes false when
        /// no property has any messages; nothing is raised if the message was not listed.
        /// </summary>
        public void RemoveError(string propertyName, string error)
        {
            if (_errors.ContainsKey(propertyName) &&
                _errors[propertyName].Contains(error))
            {
                _errors[propertyName].Remove(error);
                if (_errors[propertyName].Count == 0) _errors.Remove(propertyName);
                RaiseErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Copies the handler to a local before the null check so an unsubscribe between check and
        /// call cannot cause a null invocation.
        /// </summary>
        public void RaiseErrorsChanged(string propertyName)
        {
            var handler = ErrorsChanged;
            if (handler != null)
                handler(this, new DataErrorsChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Public, so callers can test a name, but it also records or clears the Name error;
        /// Regex.IsMatch throws ArgumentNullException for a null value.
        /// </summary>
        public bool IsNameValid(string value)
        {
            var result = true;
            if (!_nameRegex.IsMatch(value))
            {
                result = false;
                AddError("Name", NAME_ERROR, false);
            }
            else
            {
                RemoveError("Name", NAME_ERROR);
            }
            return result;
        }
        /// <summary>
        /// Splits on line breaks, dropping empty lines, and stops at the first line that fails the
        /// rule. A phrase made only of line breaks yields no lines and is valid. Example: lines
        /// "cats" and "a/b" fail on the second, because '/' is not allowed.
        /// </summary>
        private bool IsSearchPhraseValid(string value)
        {
            var result = true;
            if (value == null) return true;
            var searches = value.Split(new[] { Environment.NewLine },
                                                       StringSplitOptions.RemoveEmptyEntries);
            foreach (var search in searches)
            {
                if (!string.IsNullOrEmpty(search) && !_searchPhraseRegex.IsMatch(search))
                {
                    result = false;
                    AddError("SearchPhrase", SEARCH_ERROR, false);
                    break;
                }

            }
            if (result)
            {
                RemoveError("SearchPhrase", SEARCH_ERROR);
            }

            return result;
        }
        /// <summary>
        /// Only asks whether DirectoryInfo accepts the path; the folder need not exist.
        /// NotSupportedException, ArgumentException (for example a null or empty path) and
        /// PathTooLongException mark the path invalid, and any other exception is rethrown to the
        /// code that set TargetFolder.
        /// </summary>
        private bool IsTargetFolderValid(string value)
        {
            var result = true;
            try
            {
                // The instance is discarded; only the constructor's path checks matter.
                new DirectoryInfo(value);
                RemoveError("TargetFolder", TARGETFOLDER_ERROR);
            }
            catch (Exception ex)
            {
                if (ex is NotSupportedException || ex is ArgumentException || ex is PathTooLongException)
                {
                    result = false;
                    AddError("TargetFolder", TARGETFOLDER_ERROR, false);
                }
                else
                {
                    throw;
                }
            }
            return result;
        }
        /// <summary>
        /// A maximum of 0 means no bound and never conflicts. Otherwise a maximum below the minimum
        /// flags both properties with the same message, so the view marks both fields; for example,
        /// min 200 with max 100 flags both, while min 200 with max 0 passes.
        /// </summary>
        private bool IsHeightValid()
        {
            var result = true;
            if (MaximumHeight < MinimumHeight && MaximumHeight != 0)
            {
                result = false;
                AddError("MaximumHeight", MAXHEIGHT_LOWERTHANMIN, false);
                AddError("MinimumHeight", MAXHEIGHT_LOWERTHANMIN, false);
            }
            else
            {
                RemoveError("MaximumHeight", MAXHEIGHT_LOWERTHANMIN);
                RemoveError("MinimumHeight", MAXHEIGHT_LOWERTHANMIN);
            }
            return result;
        }
        /// <summary>
        /// Same rule as IsHeightValid, applied to widths.
        /// </summary>
        private bool IsWidthValid()
        {
            var result = true;
            if (MaximumWidth < MinimumWidth && MaximumWidth != 0)
            {
                result = false;
                AddError("MaximumWidth", MAXWIDTH_LOWERTHANMIN, false);
                AddError("MinimumWidth", MAXWIDTH_LOWERTHANMIN, false);
            }
            else
            {
                RemoveError("MaximumWidth", MAXWIDTH_LOWERTHANMIN);
                RemoveError("MinimumWidth", MAXWIDTH_LOWERTHANMIN);
            }
            return result;
        }
        /// <summary>
        /// Same rule as IsHeightValid, applied to sizes in kilobytes.
        /// </summary>
        private bool IsSizeValid()
        {
            var result = true;
            if (MaximumSize < MinimumSize && MaximumSize != 0)
            {
                result = false;
                AddError("MaximumSize", MAXSIZE_LOWERTHANMIN, false);
                AddError("MinimumSize", MAXSIZE_LOWERTHANMIN, false);
            }
            else
            {
                RemoveError("MaximumSize", MAXSIZE_LOWERTHANMIN);
                RemoveError("MinimumSize", MAXSIZE_LOWERTHANMIN);
            }
            return result;
        }

        /// <summary>
        /// INotifyDataErrorInfo lookup: returns the property's stored list itself, or null for an
        /// empty name or a property without errors, so no entity-level errors are reported.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) ||
                !_errors.ContainsKey(propertyName)) return null;
            return _errors[propertyName];
        }

        /// <summary>
        /// Flattens the messages of every property in dictionary order; the iterator is deferred,
        /// so it reads the dictionary as it stands when enumerated.
        /// </summary>
        public IEnumerable<string> GetErrors()
        {
            if (!HasErrors) yield break;

            foreach (var propErrors in _errors)
            {
                foreach (var error in propErrors.Value)
                {
                    yield return error;
                }
            }
        }

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }
        #endregion

        /// <summary>
        /// Plain flag with no notification and no part in either conversion.
        /// </summary>
        public bool IsNew { get; set; }
    }
}
