/*
 * Contract for the wizard dialog's view model: it holds the ProjectModel being edited along with
 * its title and description texts, and the Configure methods set it up for each kind of project.
 */
using NCollector.Model;

namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the wizard view model
    /// </summary>
    public interface IWizardDialogViewModel
    {
        ProjectModel ProjectModel { get; set; }
        string Description { get; set; }
        string ProgressTitle { get;}
        string Title { get; set; }
        string DescriptionTitle { get; set; }
        void ConfigureForSearch();
        void ConfigureForSimpleSearch();
        void ConfigureForFileRip();
        void ConfigureForMirror();
        void ConfigureForOfflineBrowse();
    }
}
