namespace NCollector.ViewModels
{
    /// <summary>
    /// Enum for the total status bar state
    /// </summary>
    public enum StatusBarState
    {
        /// <summary>
        /// Members number from 0 in order: OfflineBrowser is 0 and Default is 3.
        /// </summary>
        OfflineBrowser,
        Project,
        ImageBrowser,
        Default
    }
}
