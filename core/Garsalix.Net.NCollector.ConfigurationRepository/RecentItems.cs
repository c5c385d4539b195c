namespace Garsalix.Net.NCollector.ConfigurationRepository
{
    /// <summary>
    /// A start address used in a recent project.
    /// </summary>
    public class RecentUrl
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// A file extension (with its leading dot) used in a recent project.
    /// </summary>
    public class RecentExtension
    {
        public string Name { get; set; }
    }
}
