namespace NCollectorStudio.Repository.Core
{
    /// <summary>
    /// The figures of a project's runs. BytesDownloaded counts the last run, TotalBytesDownloaded
    /// every run.
    /// </summary>
    public class ProjectState
    {
        public int LinksProcessed { get; set; }
        public int DocumentsScanned { get; set; }
        public int FilesDownloaded { get; set; }
        public ProjectStatus Status { get; set; }
        public long TotalBytesDownloaded { get; set; }
        public long BytesDownloaded { get; set; }
        public long ElapsedTicks { get; set; }
    }

    /// <summary>
    /// Idle once a run has completed; Running while a run goes on or after it was stopped.
    /// </summary>
    public enum ProjectStatus
    {
        Idle,
        Running
    }
}
