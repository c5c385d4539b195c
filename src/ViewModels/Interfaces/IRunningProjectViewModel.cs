namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for project views that supports running etc.
    /// </summary>
    public interface IRunningProjectViewModel
    {
        bool IsRunning { get; set; }
        /// <summary>
        /// IsStopped has no setter, so callers change state only through IsRunning and IsPaused.
        /// </summary>
        bool IsStopped { get;}
        bool IsPaused { get; set; }
    }
}
