using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace NCollectorStudio.ProjectSchema.v01
{
    /// <summary>
    /// One download project as it is kept in a .wrp file: what to crawl, what to save and where.
    /// </summary>
    [XmlRoot("NCollectorProject", Namespace = SchemaNamespace)]
    public class ProjectSchema
    {
        /// <summary>
        /// The XML namespace of this version of the project file.
        /// </summary>
        public const string SchemaNamespace = "urn:ncollectorstudio:projectschema:v01";

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ProjectSchema));

        public ProjectSchema()
        {
            Urls = new List<UrlDefinition>();
            DomainRestrictions = new List<DomainRestriction>();
            KeywordFilters = new List<KeywordFilter>();
            HtmlFilters = new List<HtmlFilter>();
            Parameters = new List<ProjectParameter>();
            DownloaderOptions = new DownloaderOptions();
            ParserOptions = new ParserOptions();
            TranslatorOptions = new TranslatorOptions();
        }

        public string Name { get; set; }
        public string TargetFolder { get; set; }

        [XmlIgnore]
        public SchemaProjectType ProjectType { get; set; }

        /// <summary>
        /// The kind as it is written to the file: always the first name of its group, whichever
        /// alias the project holds. Any alias is read back.
        /// </summary>
        [XmlElement("ProjectType")]
        public string ProjectTypeName
        {
            get
            {
                switch (ProjectType)
                {
                    case SchemaProjectType.Mirror: return "Mirror";
                    case SchemaProjectType.OfflineBrowse: return "OfflineBrowse";
                    case SchemaProjectType.Dynamic: return "Dynamic";
                    case SchemaProjectType.Fixed: return "Fixed";
                    default: return "FileRip";
                }
            }
            set { ProjectType = (SchemaProjectType)Enum.Parse(typeof(SchemaProjectType), value, true); }
        }

        public string UserAgent { get; set; }
        public string ProviderName { get; set; }
        public string FavoriteIcon { get; set; }
        public bool PreviewMode { get; set; }
        public bool SafeMode { get; set; }
        public int? LevelLimit { get; set; }
        public int? PageLimit { get; set; }
        public int? DownloadLimit { get; set; }

        public List<UrlDefinition> Urls { get; set; }
        public List<DomainRestriction> DomainRestrictions { get; set; }
        public List<KeywordFilter> KeywordFilters { get; set; }
        public List<HtmlFilter> HtmlFilters { get; set; }
        public List<ProjectParameter> Parameters { get; set; }
        public DownloaderOptions DownloaderOptions { get; set; }
        public ParserOptions ParserOptions { get; set; }
        public TranslatorOptions TranslatorOptions { get; set; }

        /// <summary>
        /// The file the project was last loaded from or saved to; not part of the file.
        /// </summary>
        [XmlIgnore]
        public string ProjectFilename { get; set; }

        public bool IsSearch()
        {
            return ProjectType == SchemaProjectType.Dynamic || ProjectType == SchemaProjectType.Fixed;
        }

        /// <summary>
        /// A project is restricted to its domains when it holds at least one domain rule.
        /// </summary>
        public bool IsDomainRestricted()
        {
            return DomainRestrictions != null && DomainRestrictions.Count > 0;
        }

        public bool HasKeywords()
        {
            return KeywordFilters != null && KeywordFilters.Count > 0;
        }

        public bool HasHtmlFilters()
        {
            return HtmlFilters != null && HtmlFilters.Count > 0;
        }

        public void AddUrl(string url)
        {
            Urls.Add(new UrlDefinition { Url = url });
        }

        public void AddUrl(string url, CookieAuthentication cookieAuthentication)
        {
            Urls.Add(new UrlDefinition { Url = url, CookieAuthentication = cookieAuthentication });
        }

        public void AddUrl(string url, HttpAuthentication httpAuthentication)
        {
            Urls.Add(new UrlDefinition { Url = url, HttpAuthentication = httpAuthentication });
        }

        public void AddDomainRestriction(DomainRestriction restriction)
        {
            DomainRestrictions.Add(restriction);
        }

        public void AddKeywordFilter(KeywordFilter filter)
        {
            KeywordFilters.Add(filter);
        }

        public void AddHtmlFilter(HtmlFilter filter)
        {
            HtmlFilters.Add(filter);
        }

        public void AddParameter(string name, string value)
        {
            Parameters.Add(new ProjectParameter { Name = name, Value = value });
        }

        /// <summary>
        /// The parameters of that name, in the order they were added.
        /// </summary>
        public IEnumerable<ProjectParameter> GetParameters(string name)
        {
            return Parameters.Where(parameter => parameter.Name == name).ToList();
        }

        /// <summary>
        /// Sets the size limits in bytes; with neither bound the restriction is removed.
        /// </summary>
        public void SetSizeRestriction(long? minimumBytes, long? maximumBytes)
        {
            DownloaderOptions.SizeRestriction = minimumBytes == null && maximumBytes == null
                ? null
                : new SizeRestriction { MinimumBytes = minimumBytes, MaximumBytes = maximumBytes };
        }

        /// <summary>
        /// Sets the image dimension limits in pixels; with no bound the restriction is removed.
        /// </summary>
        public void SetImageDimensionRestriction(int? minimumWidth, int? minimumHeight, int? maximumWidth, int? maximumHeight)
        {
            DownloaderOptions.ImageDimensionRestriction = minimumWidth == null && minimumHeight == null && maximumWidth == null && maximumHeight == null
                ? null
                : new ImageDimensionRestriction
                {
                    MinimumWidth = minimumWidth,
                    MinimumHeight = minimumHeight,
                    MaximumWidth = maximumWidth,
                    MaximumHeight = maximumHeight
                };
        }

        /// <summary>
        /// Writes the project to the file and remembers the file as ProjectFilename.
        /// </summary>
        public void Save(string path)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                _serializer.Serialize(writer, this);
            }
            ProjectFilename = path;
        }

        /// <summary>
        /// Reads a project file. A file that is not in this format gives null; a missing file, or
        /// a project file that can't be read, throws.
        /// </summary>
        public static Task<ProjectSchema> LoadAsync(string path)
        {
            return Task.Run(() =>
            {
                var text = File.ReadAllText(path);
                try
                {
                    using (var reader = XmlReader.Create(new StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    {
                        if (!_serializer.CanDeserialize(reader))
                        {
                            return null;
                        }
                        var project = (ProjectSchema)_serializer.Deserialize(reader);
                        project.ProjectFilename = path;
                        return project;
                    }
                }
                catch (XmlException)
                {
                    return null;
                }
            });
        }
    }
}
