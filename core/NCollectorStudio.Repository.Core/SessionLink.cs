namespace NCollectorStudio.Repository.Core
{
    /// <summary>
    /// One link that a run met: where it was found, what became of it and where its file lies.
    /// </summary>
    public class SessionLink
    {
        public string RequestUri { get; set; }
        public string Referrer { get; set; }
        public int Level { get; set; }
        public string Extension { get; set; }
        public long Length { get; set; }
        public SessionLinkStatus Status { get; set; }
        public string StatusText { get; set; }
        public string LocalRelativePath { get; set; }
        public string LocalFullPath { get; set; }
    }

    /// <summary>
    /// What became of a link. Downloaded is another name for Success.
    /// </summary>
    public enum SessionLinkStatus
    {
        Scanned,
        Aborted,
        Success,
        Downloaded = Success,
        Preview,
        Failed
    }

    /// <summary>
    /// ReadOnly opens a repository without creating or changing anything; an absent file reads as
    /// empty.
    /// </summary>
    public enum ProjectRepositoryMode
    {
        ReadWrite,
        ReadOnly
    }
}
