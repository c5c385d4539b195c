using Caliburn.Micro;
using NCollector.Model;

namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for main views model
    /// </summary>
    public interface IMainViewModel
    {
        BindableCollection<PersistedProjectModel> Projects { get;}
        /// <summary>
        /// The project is selected by its file path, not by an item from Projects.
        /// </summary>
        void SetSelectedProject(string projectFilePath);
        void ShowWizard();
    }
}
