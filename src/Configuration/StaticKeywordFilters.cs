using System.Collections.Generic;
using NCollector.Model;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.Configuration
{
    /// <summary>
    /// The groups of exclude keyword filters that the wizard switches on and off as one option.
    /// Each read returns new models, so a project holding them never shares them with another;
    /// ProjectModel finds them again by value.
    /// </summary>
    public static class StaticKeywordFilters
    {
        /// <summary>
        /// Links to ad servers and to banners.
        /// </summary>
        public static IList<KeywordFilterModel> AdFilters
        {
            get
            {
                return new[]
                {
                    Exclude(@"(?i)(^|\.)(ads?|adserver|adservice|adclick|banners?)\d*\.", UrlFragment.Host),
                    Exclude(@"(?i)(^|\.)(doubleclick\.net|googlesyndication\.com|adnxs\.com)$", UrlFragment.Host),
                    Exclude(@"(?i)/(ads?|adserver|adclick|banners?)/", UrlFragment.Path)
                };
            }
        }

        /// <summary>
        /// Links to thumbnails, for instance "/thumbs/cat.jpg" or "cat_tn.jpg".
        /// </summary>
        public static IList<KeywordFilterModel> ThumbnailFilters
        {
            get
            {
                return new[]
                {
                    Exclude(@"(?i)thumb", UrlFragment.Path),
                    Exclude(@"(?i)[_\-.](t|tn|th|small)\.\w+$", UrlFragment.Path)
                };
            }
        }

        /// <summary>
        /// Log-out and sign-out links, so that a signed-in crawl does not end its own session.
        /// </summary>
        public static IList<KeywordFilterModel> LogoutPreventionFilters
        {
            get
            {
                return new[]
                {
                    Exclude(@"(?i)(log|sign)[\-_ ]?(out|off)", UrlFragment.Full)
                };
            }
        }

        private static KeywordFilterModel Exclude(string keyword, UrlFragment fragment)
        {
            return new KeywordFilterModel
            {
                Keyword = keyword,
                Type = IncludeExclude.Exclude,
                UrlFilterType = UrlMode.All,
                UrlFragmentType = fragment,
                LevelExpression = string.Empty
            };
        }
    }
}
