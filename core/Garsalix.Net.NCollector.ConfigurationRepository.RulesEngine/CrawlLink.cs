using System;
using System.Linq;

namespace Garsalix.Net.NCollector.ConfigurationRepository.RulesEngine
{
    /// <summary>
    /// One link the crawl met: its address, the page it was found on and its level. Start
    /// addresses are level 1; a link found on a level-n page is level n+1, and a link found in a
    /// style sheet or script file has the level of that file.
    /// </summary>
    public class CrawlLink
    {
        public CrawlLink(Uri uri, string referrer, int level, bool isEmbedded)
        {
            Uri = uri;
            Referrer = referrer;
            Level = level;
            IsEmbedded = isEmbedded;
            Extension = GetExtension(uri);
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// The address without its #fragment, the key of the link in the records.
        /// </summary>
        public string Address
        {
            get { return Uri.GetLeftPart(UriPartial.Query); }
        }

        public string Referrer { get; private set; }
        public int Level { get; private set; }

        /// <summary>
        /// True for a resource a page shows or uses (image, style sheet, script, object) rather
        /// than a link to follow.
        /// </summary>
        public bool IsEmbedded { get; private set; }

        /// <summary>
        /// True for a project's start address, which the domain and keyword rules do not drop.
        /// </summary>
        public bool IsStart { get; set; }

        /// <summary>
        /// True for a frame's page, part of the page that shows it: same level, no page limit.
        /// </summary>
        public bool IsFrame { get; set; }

        /// <summary>
        /// The extension of the last path segment, lower case with its dot, or empty.
        /// </summary>
        public string Extension { get; private set; }

        /// <summary>
        /// The extension of the address's last path segment, lower case with its dot; empty when
        /// the segment has none or something that is not a plain extension.
        /// </summary>
        public static string GetExtension(Uri uri)
        {
            var segment = Uri.UnescapeDataString(uri.AbsolutePath);
            segment = segment.Substring(segment.LastIndexOf('/') + 1);
            var dot = segment.LastIndexOf('.');
            if (dot < 0 || segment.Length - dot > 8 || dot == segment.Length - 1)
            {
                return string.Empty;
            }
            var extension = segment.Substring(dot).ToLowerInvariant();
            return extension.Skip(1).All(char.IsLetterOrDigit) ? extension : string.Empty;
        }
    }

    /// <summary>
    /// Why a link is skipped.
    /// </summary>
    public enum SkipReason
    {
        None,
        DomainRule,
        KeywordRule,
        MaxLevels,
        MaxPages,
        NotWanted
    }

    /// <summary>
    /// What the crawl does with one link: scan it for links (and read what it turns out to be),
    /// save it, read it for links as a style sheet or script, or skip it for a reason.
    /// </summary>
    public class LinkDecision
    {
        public bool Scan { get; set; }
        public bool Download { get; set; }
        public bool Parse { get; set; }
        public SkipReason SkipReason { get; set; }

        public bool IsSkipped
        {
            get { return !Scan && !Download && !Parse; }
        }

        public static LinkDecision Skip(SkipReason reason)
        {
            return new LinkDecision { SkipReason = reason };
        }
    }
}
