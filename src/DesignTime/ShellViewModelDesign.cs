/*
 * Implements IShellViewModel with constant titles and empty behaviour: each wizard method,
 * ImportProject, ShowOverlay and HideOverlay return without doing anything. The constructor only
 * sets the taskbar progress state to Normal, and CurrentSpider stays null until assigned.
 */
using System.Threading.Tasks;
using System.Windows.Shell;

using Garsalix.Net.NCollector.ConfigurationRepository.RulesEngine;
using Garsalix.Net.NCollector.Core.Spider;

using NCollector.ViewModels;
using NCollector.ViewModels.Interfaces;

using NCollectorStudio.ProjectSchema.v01;

namespace NCollector.DesignTime
{
    public class ShellViewModelDesign : IShellViewModel
    {
        public ShellViewModelDesign()
        {
            this.ProgressState = TaskbarItemProgressState.Normal;
        }

        public WebripperSpider CurrentSpider
        {
            get;
            set;
        }

        public string ApplicationName
        {
            get
            {
                return "NCollector Studio Design Mode";
            }
        }

        /// <summary>
        /// Both titles are constant strings; ApplicationTitle is not built from ApplicationName.
        /// </summary>
        public string ApplicationTitle
        {
            get
            {
                return "NCollector Studio (licensed to test)";
            }
        }

        /// <summary>
        /// Does not touch IsOverlayVisible; that flag changes only when it is set directly.
        /// </summary>
        public void ShowOverlay()
        {
        }

        public void HideOverlay()
        {
        }

        public bool IsOverlayVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Auto-property that the constructor starts at Normal; only a direct set changes it
        /// afterwards.
        /// </summary>
        public TaskbarItemProgressState ProgressState
        {
            get;
            set;
        }

        /// <summary>
        /// Always returns true without showing a dialog.
        /// </summary>
        public bool DisplaySaveDialog()
        {
            return true;
        }

        public Task DisplayStopDialog(StopDialogMode mode)
        {
            return null;
        }

        public void DisplayGoogleSearchWizard()
        {
        }

        public void DisplayBingSearchWizard()
        {
        }

        public void DisplayImageOptimizedWizard(string input)
        {
        }

        public void DisplayVideoOptimizedWizard(string input)
        {
        }

        public void DisplayDocumentOptimizedWizard(string input)
        {
        }

        public void DisplayMusicOptimizedWizard(string input)
        {
        }

        public void DisplaySinglePageOptimizedOfflineWizard(string input)
        {
        }

        public void DisplayNewsSiteOptimizedOfflineWizard(string input)
        {
        }

        public void DisplayCompleteOptimizedOfflineWizard(string input)
        {
        }

        public void DisplayNewFileRipWizard(string input)
        {
        }

        public void DisplayNewMirrorWizard(string input)
        {
        }

        public void DisplayNewOfflineBrowseWizard(string input)
        {
        }

        public void DisplayNewSearchWizard()
        {
        }

        public void ImportProject(string input)
        {
        }
    }
}
