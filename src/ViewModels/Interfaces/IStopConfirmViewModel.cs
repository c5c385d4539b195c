using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for stop confirm view models
    /// </summary>
    public interface IStopConfirmViewModel
    {
        StopDialogMode DialogMode { get; set; }
        StopConfirmResult ResultState { get; }
        /// <summary>
        /// Project is write-only here: it is handed in before display and never read back through
        /// this interface.
        /// </summary>
        ProjectSchema Project { set; }
        string DialogText { get; }
    }
}
