namespace NCollector.ViewModels.Messages
{
    /// <summary>
    /// Enum of spider states
    /// </summary>
    public enum SpiderState
    {
        /// <summary>
        /// Running is 0, so a default-initialised state reads as Running, not Stopped.
        /// </summary>
        Running,
        Paused,
        Stopped
    }
}
