/*
 * Implements ISpider with a snapshot of sample crawl figures set once in the constructor and not
 * updated afterwards. It composes other sample objects: a named ProjectSchema as configuration, a
 * ProgressingComponentModelDesign for the current phase, an empty RulesEngineDesign and a
 * SpiderStatisticsDesign with fixed skip counters. FavouriteIcon is the only property left unset,
 * so it stays null.
 */
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.ConfigurationRepository.RulesEngine;
using Garsalix.Net.NCollector.Core.Spider;
using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.DesignTime
{
    public class SpiderModelDesign : ISpider
    {
        public SpiderModelDesign()
        {
            this.CurrentConfiguration = new ProjectSchema { Name= "Dummy Project" };
            this.CurrentProgressingComponent = new ProgressingComponentModelDesign();
            this.TotalPagesScanned = 5;
            this.TotalBytesDownloaded = 1000221;
            // BytesDownloaded (423423) is set independently of TotalBytesDownloaded (1000221),
            // about 42 percent of it; neither is computed from the other.
            this.BytesDownloaded = 423423;
            this.FailedLinkDownloads = 1;
            this.FilesAlreadyInCache = 2;
            this.RulesEngine = new RulesEngineDesign();
            this.Statistics = new SpiderStatisticsDesign();

        }

        // Properties
        public SpiderStatisticsDesign Statistics
        {
            get; set;
        }

        public ProgressingComponentModelDesign CurrentProgressingComponent
        {
            get; set;
        }

        public int TotalPagesScanned
        {
            get; set;
        }

        /// <summary>
        /// Byte counts are int, so they top out at int.MaxValue, just over 2 GB.
        /// </summary>
        public int TotalBytesDownloaded
        {
            get; set;
        }

        public int BytesDownloaded
        {
            get; set;
        }

        public int FailedLinkDownloads
        {
            get; set;
        }

        public int FilesAlreadyInCache
        {
            get; set;
        }

        public string FavouriteIcon
        {
            get; set;
        }

        public RulesEngineDesign RulesEngine
        {
            get; set;
        }

        public ProjectSchema CurrentConfiguration
        {
            get; set;
        }
    }

    /// <summary>
    /// Plain counters, one per reason a link or page was skipped plus DownloadedFiles, each given a
    /// fixed value in the constructor.
    /// </summary>
    public class SpiderStatisticsDesign 
    {
        public SpiderStatisticsDesign()
        {
            this.LinksNotAllowedByRobot = 12;
            this.PageNotScannedMaxLevelsReached = 3;
            this.PageNotScannedMaxPagesReached = 4;
            this.LinksNotMatchingKeywordRule = 14;
            this.LinksIgnoredDomainRestrictions = 2;
            this.DownloadedFiles = 1001;
        }

        public int LinksNotMatchingKeywordRule
        {
            get; set;
        }

        public int PageNotScannedMaxPagesReached
        {
            get; set;
        }

        public int PageNotScannedMaxLevelsReached
        {
            get; set;
        }

        public int LinksNotAllowedByRobot
        {
            get; set;
        }

        public int LinksIgnoredDomainRestrictions
        {
            get; set;
        }

        public int DownloadedFiles
        {
            get; set;
        }
    }
}
