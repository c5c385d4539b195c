/*
 * Contract for the shell window's view model: it holds the current spider, exposes the application
 * name and title, shows or hides an overlay, and opens each kind of project wizard, as well as
 * project import.
 */
using System.Threading.Tasks;
using Garsalix.Net.NCollector.Core.Spider;

namespace NCollector.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for desktop windows view model
    /// </summary>
    public interface IShellViewModel
    {
        WebripperSpider CurrentSpider { get; set; }
        string ApplicationName { get; }
        string ApplicationTitle { get; }
        void ShowOverlay();
        void HideOverlay();
        /// <summary>
        /// Returns a Task so callers can await the stop dialog; the mode chooses between the Stop
        /// and End values of StopDialogMode.
        /// </summary>
        Task DisplayStopDialog(StopDialogMode mode);
        void DisplayGoogleSearchWizard();
        void DisplayBingSearchWizard();
        void DisplaySinglePageOptimizedOfflineWizard(string input);
        void DisplayNewsSiteOptimizedOfflineWizard(string input);
        void DisplayCompleteOptimizedOfflineWizard(string input);
        void DisplayNewFileRipWizard(string input);
        void DisplayNewMirrorWizard(string input);
        void DisplayNewOfflineBrowseWizard(string input);
        void DisplayNewSearchWizard();
        void DisplayImageOptimizedWizard(string input);
        void DisplayVideoOptimizedWizard(string input);
        void DisplayDocumentOptimizedWizard(string input);
        void DisplayMusicOptimizedWizard(string input);
        void ImportProject(string input);
    }
}
