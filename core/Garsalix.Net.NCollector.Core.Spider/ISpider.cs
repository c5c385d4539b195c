using NCollectorStudio.ProjectSchema.v01;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// The figures of a crawl that the running view shows.
    /// </summary>
    public interface ISpider
    {
        ProjectSchema CurrentConfiguration { get; }
        int TotalPagesScanned { get; }
        int FailedLinkDownloads { get; }
        int FilesAlreadyInCache { get; }
        string FavouriteIcon { get; }
    }
}
