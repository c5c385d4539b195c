using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Garsalix.Net.NCollector.Core;
using NCollectorStudio.ProjectSchema.v01;

namespace Garsalix.Net.NCollector.ConfigurationRepository.RulesEngine
{
    /// <summary>
    /// The rules of one project that decide, for one link, whether the crawl scans it, saves it,
    /// reads it for links or skips it: domain rules, keyword filters, levels and extensions.
    /// </summary>
    public class CrawlRules
    {
        private static readonly HashSet<string> _pageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            string.Empty, ".htm", ".html", ".shtml", ".xhtml", ".php", ".php3", ".php4", ".php5", ".asp", ".aspx",
            ".jsp", ".jspx", ".cfm", ".cgi", ".pl", ".py", ".do", ".action"
        };
        private static readonly HashSet<string> _feedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".rss", ".atom", ".xml" };

        private readonly ProjectSchema _project;
        private readonly List<DomainRule> _domainRules;
        private readonly List<KeywordRule> _keywordRules;

        public CrawlRules(ProjectSchema project)
        {
            _project = project;
            _domainRules = (project.DomainRestrictions ?? new List<DomainRestriction>()).Select(rule => new DomainRule(rule)).ToList();
            _keywordRules = (project.KeywordFilters ?? new List<KeywordFilter>()).Select(filter => new KeywordRule(filter)).ToList();
        }

        /// <summary>
        /// Mirror and offline-browse projects save every scanned page and its embedded resources.
        /// </summary>
        public bool SavesSite
        {
            get { return _project.ProjectType == SchemaProjectType.Mirror || _project.ProjectType == SchemaProjectType.OfflineBrowse; }
        }

        /// <summary>
        /// Decides for one link, given the pages scanned so far. Start addresses pass the domain and
        /// keyword rules. A file whose extension is wanted passes the domain rules, and may lie one
        /// level past the level limit, when IgnoreLevelLimitForMatchingExtensions is on.
        /// </summary>
        public LinkDecision Evaluate(CrawlLink link, int pagesScanned)
        {
            var matchesExtension = MatchesExtension(link.Extension, link.Level);
            var lastLevelFile = matchesExtension && _project.DownloaderOptions.IgnoreLevelLimitForMatchingExtensions;
            var isPage = IsPageLink(link);
            var outsideDomain = false;
            if (!link.IsStart)
            {
                outsideDomain = !IsAllowedByDomain(link.Uri, link.Level, link.IsEmbedded);
                if (!lastLevelFile && outsideDomain)
                {
                    return LinkDecision.Skip(SkipReason.DomainRule);
                }
                if (!IsAllowedByKeywords(link.Uri, link.Level, isPage))
                {
                    return LinkDecision.Skip(SkipReason.KeywordRule);
                }
            }
            var withinLevels = IsWithinLevelLimit(link.Level);
            var lastLevel = lastLevelFile && link.Level == _project.LevelLimit + 1;
            if (isPage)
            {
                // A wanted page outside the domain rules is saved, not scanned.
                if (!withinLevels || outsideDomain)
                {
                    return lastLevel || withinLevels ? new LinkDecision { Download = true } : LinkDecision.Skip(SkipReason.MaxLevels);
                }
                if (!link.IsFrame && _project.PageLimit != null && _project.PageLimit > 0 && pagesScanned >= _project.PageLimit)
                {
                    return LinkDecision.Skip(SkipReason.MaxPages);
                }
                return new LinkDecision { Scan = true, Download = SavesSite || matchesExtension };
            }
            var decision = new LinkDecision
            {
                Download = (matchesExtension && (withinLevels || lastLevel)) || (SavesSite && link.IsEmbedded),
                Parse = IsParsedResource(link.Extension) && (withinLevels || link.IsEmbedded)
            };
            if (decision.IsSkipped)
            {
                decision.SkipReason = SkipReason.NotWanted;
            }
            return decision;
        }

        /// <summary>
        /// True when the extension is one the project saves, on a level of that extension's Level.
        /// </summary>
        public bool MatchesExtension(string extension, int level)
        {
            if (string.IsNullOrEmpty(extension) || !_project.DownloaderOptions.HasExtensions())
            {
                return false;
            }
            return _project.DownloaderOptions.Extensions.Any(e => Normalize(e.Name) == extension.ToLowerInvariant() && e.Level.Contains(level));
        }

        public bool IsWithinLevelLimit(int level)
        {
            return _project.LevelLimit == null || _project.LevelLimit <= 0 || level <= _project.LevelLimit;
        }

        /// <summary>
        /// A followed link whose extension names a page (or none), or a feed when feeds are read.
        /// </summary>
        public bool IsPageLink(CrawlLink link)
        {
            return !link.IsEmbedded && (IsPageExtension(link.Extension) || (_project.ParserOptions.Rss.Parse && _feedExtensions.Contains(link.Extension)));
        }

        /// <summary>
        /// True for a page's extension, none, or one whose type is not known ("/users/john.doe").
        /// </summary>
        public static bool IsPageExtension(string extension)
        {
            return _pageExtensions.Contains(extension) || MimeHelper.GetInstance().GetMimeTypeFromExtension(extension) == MimeHelper.DefaultMimeType;
        }

        /// <summary>
        /// Style sheets and scripts are fetched to be read for links when their option is on.
        /// </summary>
        public bool IsParsedResource(string extension)
        {
            return (extension == ".css" && _project.ParserOptions.Css.Parse) || (extension == ".js" && _project.ParserOptions.Javascript.Parse);
        }

        /// <summary>
        /// Without domain rules every address is allowed. Otherwise the rules on the link's level
        /// apply (for an embedded resource only those EnabledForEmbedded): no Exclude rule may
        /// match, and an Include rule must match, unless the project has no Include rule at all or
        /// none applies to this embedded resource.
        /// </summary>
        public bool IsAllowedByDomain(Uri uri, int level, bool embedded)
        {
            if (!_project.IsDomainRestricted())
            {
                return true;
            }
            var rules = _domainRules.Where(rule => rule.Restriction.Level.Contains(level) && (!embedded || rule.Restriction.EnabledForEmbedded)).ToList();
            if (rules.Any(rule => rule.Restriction.IncludeExclude == IncludeExclude.Exclude && rule.Matches(uri)))
            {
                return false;
            }
            var includes = rules.Where(rule => rule.Restriction.IncludeExclude == IncludeExclude.Include).ToList();
            if (includes.Count == 0)
            {
                return embedded || _domainRules.All(rule => rule.Restriction.IncludeExclude == IncludeExclude.Exclude);
            }
            return includes.Any(rule => rule.Matches(uri));
        }

        /// <summary>
        /// The keyword filters for the link's kind (page or file) on its level: no Exclude filter
        /// may match, and when there are Include filters one of them must match.
        /// </summary>
        public bool IsAllowedByKeywords(Uri uri, int level, bool isPage)
        {
            var filters = _keywordRules.Where(rule => rule.AppliesTo(level, isPage)).ToList();
            if (filters.Any(rule => rule.Filter.IncludeExclude == IncludeExclude.Exclude && rule.Matches(uri)))
            {
                return false;
            }
            var includes = filters.Where(rule => rule.Filter.IncludeExclude == IncludeExclude.Include).ToList();
            return includes.Count == 0 || includes.Any(rule => rule.Matches(uri));
        }

        private static string Normalize(string extension)
        {
            extension = (extension ?? string.Empty).Trim().ToLowerInvariant();
            return extension.StartsWith(".") ? extension : "." + extension;
        }

        /// <summary>
        /// A domain rule's expression as a pattern over "host/path" (and "host:port/path"): *
        /// matches anything, "*.example.com" also matches "example.com", an expression without a
        /// path matches every path of the host, and one with a path matches the paths it starts.
        /// </summary>
        private class DomainRule
        {
            private readonly Regex _regex;

            public DomainRule(DomainRestriction restriction)
            {
                Restriction = restriction;
                var expression = (restriction.UriExpression ?? string.Empty).Trim();
                var scheme = expression.IndexOf("://", StringComparison.Ordinal);
                if (scheme >= 0)
                {
                    expression = expression.Substring(scheme + 3);
                }
                var pattern = expression.StartsWith("*.")
                    ? @"(.*\.)?" + Wildcard(expression.Substring(2))
                    : Wildcard(expression);
                pattern = "^" + pattern + (expression.Contains("/") ? string.Empty : "(:[0-9]+)?(/.*)?$");
                _regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            public DomainRestriction Restriction { get; private set; }

            public bool Matches(Uri uri)
            {
                return _regex.IsMatch(uri.Host + uri.AbsolutePath) || _regex.IsMatch(uri.Authority + uri.AbsolutePath);
            }

            private static string Wildcard(string text)
            {
                return Regex.Escape(text).Replace(@"\*", ".*");
            }
        }

        /// <summary>
        /// A keyword filter's regular expression (ignoring case) over the fragment it names. A
        /// keyword that is not a valid expression is matched as plain text.
        /// </summary>
        private class KeywordRule
        {
            private readonly Regex _regex;

            public KeywordRule(KeywordFilter filter)
            {
                Filter = filter;
                try
                {
                    _regex = new Regex(filter.Keyword ?? string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }
                catch (ArgumentException)
                {
                    _regex = new Regex(Regex.Escape(filter.Keyword), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }
            }

            public KeywordFilter Filter { get; private set; }

            public bool AppliesTo(int level, bool isPage)
            {
                return Filter.LevelRange.Contains(level)
                    && (Filter.FilterMode == UrlMode.All || (Filter.FilterMode == UrlMode.Page) == isPage);
            }

            public bool Matches(Uri uri)
            {
                switch (Filter.UrlFragment)
                {
                    case UrlFragment.Host:
                        return _regex.IsMatch(uri.Host);
                    case UrlFragment.Path:
                        return _regex.IsMatch(Uri.UnescapeDataString(uri.AbsolutePath));
                    case UrlFragment.Query:
                        return _regex.IsMatch(Uri.UnescapeDataString(uri.Query.TrimStart('?')));
                    default:
                        return _regex.IsMatch(uri.AbsoluteUri);
                }
            }
        }
    }
}
