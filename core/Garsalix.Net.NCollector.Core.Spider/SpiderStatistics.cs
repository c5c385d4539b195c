/*
 * Holds the crawl's counters of skipped links, restricted files and saved files as int properties
 * whose setters call NotifyOfPropertyChange after every assignment. Only code in this assembly can
 * set them; the spider increments each one as it skips or keeps a link and reads DownloadedFiles
 * back when it saves the run's progress.
 */
namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// How many links a crawl skipped, by reason, and how many files it saved.
    /// </summary>
    public class SpiderStatistics : NotifyingObject
    {
        /// <summary>
        /// Backing fields start at zero for every new spider, since each spider builds its own
        /// statistics; nothing here carries them over from an earlier run.
        /// </summary>
        private int _linksNotAllowedByRobot;
        private int _pageNotScannedMaxLevelsReached;
        private int _pageNotScannedMaxPagesReached;
        private int _linksNotMatchingKeywordRule;
        private int _linksIgnoredDomainRestrictions;
        private int _filesNotKeptByRestrictions;
        private int _downloadedFiles;

        /// <summary>
        /// Counted only when the project enables robots.txt checking and the site's robots.txt
        /// forbids the link; links the rules already skipped are not checked.
        /// </summary>
        public int LinksNotAllowedByRobot
        {
            get { return _linksNotAllowedByRobot; }
            // A ++ on the property reads, adds and writes back through this setter, so each
            // increment notifies once with the new value.
            internal set
            {
                _linksNotAllowedByRobot = value;
                NotifyOfPropertyChange(() => LinksNotAllowedByRobot);
            }
        }

        /// <summary>
        /// Links the rules skipped with SkipReason.MaxLevels; despite the name, each one is a link,
        /// not necessarily a page.
        /// </summary>
        public int PageNotScannedMaxLevelsReached
        {
            get { return _pageNotScannedMaxLevelsReached; }
            internal set
            {
                _pageNotScannedMaxLevelsReached = value;
                NotifyOfPropertyChange(() => PageNotScannedMaxLevelsReached);
            }
        }

        /// <summary>
        /// Links the rules skipped with SkipReason.MaxPages; the rules are given the number of
        /// pages scanned so far.
        /// </summary>
        public int PageNotScannedMaxPagesReached
        {
            get { return _pageNotScannedMaxPagesReached; }
            internal set
            {
                _pageNotScannedMaxPagesReached = value;
                NotifyOfPropertyChange(() => PageNotScannedMaxPagesReached);
            }
        }

        /// <summary>
        /// Links the rules skipped with SkipReason.KeywordRule.
        /// </summary>
        public int LinksNotMatchingKeywordRule
        {
            get { return _linksNotMatchingKeywordRule; }
            internal set
            {
                _linksNotMatchingKeywordRule = value;
                NotifyOfPropertyChange(() => LinksNotMatchingKeywordRule);
            }
        }

        /// <summary>
        /// Links the rules skipped with SkipReason.DomainRule.
        /// </summary>
        public int LinksIgnoredDomainRestrictions
        {
            get { return _linksIgnoredDomainRestrictions; }
            internal set
            {
                _linksIgnoredDomainRestrictions = value;
                NotifyOfPropertyChange(() => LinksIgnoredDomainRestrictions);
            }
        }

        /// <summary>
        /// Files fetched but not kept because of the size or image dimension restriction.
        /// </summary>
        public int FilesNotKeptByRestrictions
        {
            get { return _filesNotKeptByRestrictions; }
            internal set
            {
                _filesNotKeptByRestrictions = value;
                NotifyOfPropertyChange(() => FilesNotKeptByRestrictions);
            }
        }

        /// <summary>
        /// Files saved this run (in preview mode: recorded as Preview).
        /// </summary>
        public int DownloadedFiles
        {
            get { return _downloadedFiles; }
            internal set
            {
                _downloadedFiles = value;
                NotifyOfPropertyChange(() => DownloadedFiles);
            }
        }
    }
}
