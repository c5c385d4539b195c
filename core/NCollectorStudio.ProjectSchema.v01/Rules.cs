using System.Xml.Serialization;

namespace NCollectorStudio.ProjectSchema.v01
{
    /// <summary>
    /// A start address, with the sign-in it needs.
    /// </summary>
    public class UrlDefinition
    {
        [XmlAttribute]
        public string Url { get; set; }
        public CookieAuthentication CookieAuthentication { get; set; }
        public HttpAuthentication HttpAuthentication { get; set; }
    }

    /// <summary>
    /// The cookie string sent to a start address's host.
    /// </summary>
    public class CookieAuthentication
    {
        public CookieAuthentication()
        {
        }

        public CookieAuthentication(string cookieString)
        {
            CookieString = cookieString;
        }

        public string CookieString { get; set; }
    }

    /// <summary>
    /// The basic credentials sent to a start address's host.
    /// </summary>
    public class HttpAuthentication
    {
        public HttpAuthentication()
        {
        }

        public HttpAuthentication(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// An include or exclude rule on the hosts and paths a crawl may follow. UriExpression may hold
    /// * wildcards, for instance "*.example.com" or "www.example.com/images/*".
    /// </summary>
    public class DomainRestriction
    {
        public DomainRestriction()
        {
            Level = LevelRange.Parse(null);
        }

        public DomainRestriction(string uriExpression)
            : this()
        {
            UriExpression = uriExpression;
        }

        [XmlAttribute]
        public string UriExpression { get; set; }
        [XmlAttribute]
        public IncludeExclude IncludeExclude { get; set; }
        [XmlAttribute]
        public bool EnabledForEmbedded { get; set; }
        [XmlIgnore]
        public LevelRange Level { get; set; }

        [XmlAttribute("Level")]
        public string LevelExpression
        {
            get { return Level.OriginalInput; }
            set { Level = LevelRange.Parse(value); }
        }
    }

    /// <summary>
    /// A file extension to save (with its leading dot), on the levels of Level.
    /// </summary>
    public class Extension
    {
        public Extension()
        {
            Level = LevelRange.Parse(null);
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlIgnore]
        public LevelRange Level { get; set; }

        [XmlAttribute("Level")]
        public string LevelExpression
        {
            get { return Level.OriginalInput; }
            set { Level = LevelRange.Parse(value); }
        }
    }

    /// <summary>
    /// A regular expression matched against one fragment of the links that FilterMode names.
    /// </summary>
    public class KeywordFilter
    {
        public KeywordFilter()
        {
            LevelRange = LevelRange.Parse(null);
        }

        [XmlAttribute]
        public string Keyword { get; set; }
        [XmlAttribute]
        public IncludeExclude IncludeExclude { get; set; }
        [XmlAttribute]
        public UrlMode FilterMode { get; set; }
        [XmlAttribute]
        public UrlFragment UrlFragment { get; set; }
        [XmlIgnore]
        public LevelRange LevelRange { get; set; }

        [XmlAttribute("Level")]
        public string LevelExpression
        {
            get { return LevelRange.OriginalInput; }
            set { LevelRange = LevelRange.Parse(value); }
        }
    }

    /// <summary>
    /// An XPath over the pages of its levels.
    /// </summary>
    public class HtmlFilter
    {
        public HtmlFilter()
        {
            LevelRange = LevelRange.Parse(null);
        }

        public HtmlFilter(string xPath, string levelExpression, HtmlFilterTarget enabledFor)
        {
            XPath = xPath;
            LevelRange = LevelRange.Parse(levelExpression);
            EnabledFor = enabledFor;
        }

        [XmlAttribute]
        public string XPath { get; set; }
        [XmlAttribute]
        public HtmlFilterTarget EnabledFor { get; set; }
        [XmlIgnore]
        public LevelRange LevelRange { get; set; }

        [XmlAttribute("Level")]
        public string LevelExpression
        {
            get { return LevelRange.OriginalInput; }
            set { LevelRange = LevelRange.Parse(value); }
        }
    }

    /// <summary>
    /// A named value, such as one "[SEARCHQUERY]" of a search project.
    /// </summary>
    public class ProjectParameter
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }
}
