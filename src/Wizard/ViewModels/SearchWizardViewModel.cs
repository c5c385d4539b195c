/*
 * Search-mode setup page of the wizard. On each activation it sets the dialog header. If
 * SearchProviderManager has no providers, it asks in a yes/no message box whether to open a web
 * search for providers, and opens that search in the browser on Yes. SelectFolder lets the user
 * pick a download folder and stores it in ProjectModel.TargetFolder only when the current user can
 * write to it. SetDescriptionResource swaps the header text for a resource key.
 */
using System.Windows;
using System.Windows.Forms;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Net.NCollector.Core.Search;
using Garsalix.Utils.Security;
using Garsalix.Utils;
using NCollector.Extensions;
using NCollector.Wizard.ViewModels.Interfaces;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.Properties;
using System;

namespace NCollector.Wizard.ViewModels
{
    public class SearchWizardViewModel : WizardPageViewModelBase, ISearchWizardViewModel
    {
        private readonly IWizardDialogViewModel _wizardDialogViewModel;
        private readonly IWindowManager _windowManager;

        private const string NoProvidersFoundMessage = "NCollector Studio requires at least one search provider to work in search mode." +
                                                       "\n\nA web search can be performed automatically for you, so that you can " 
                                                       + "download and install search providers." 
                                                       + " " 
                                                       + "\n\nPlease put the downloaded providers in the 'SearchProviders'-folder after to install." 
                                                       + "\n\nPlease click 'Yes' to perform a search, or 'No' to ignore.";	
        /// <summary>
        /// The page opened in the browser when the user answers Yes to the provider prompt.
        /// </summary>
        private const string GoogleSearchProviderSearchUrl = "http://www.google.com/search?q=%22ncollector+studio%22+%22search+provider%22";

        public SearchWizardViewModel(IWizardDialogViewModel wizardDialogViewModel, IWindowManager windowManager)
            : base(wizardDialogViewModel)
        {
            // Rejected early because OnActivate and SetDescriptionResource write to this dialog.
            if (wizardDialogViewModel == null)
            {
                throw new ArgumentNullException("wizardDialogViewModel");
            }
            _wizardDialogViewModel = wizardDialogViewModel;
            _windowManager = windowManager;
        }

        protected override void OnActivate()
        {
            _wizardDialogViewModel.Title = "Search Setup";
            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_SEARCH_GENERAL;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_SEARCH_GENERAL_TITLE;

            // Checked on every activation, so the prompt reappears each time the page is shown
            // while no providers exist.
            if (AvailableSearchProviders.Count == 0 )
            {
                if(_windowManager.ShowMetroMessageBox(NoProvidersFoundMessage, "No search providers found", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    WebPageSpawner.SpawnWebpage(GoogleSearchProviderSearchUrl);
                }
            }

            base.OnActivate();
        }

        public override string DownloadQueryValue
        {
            get { return "search"; }
        }

        public void SelectFolder()
        {
            // The picker starts at the configured downloads folder; cancelling leaves TargetFolder
            // unchanged.
            FolderBrowserDialog dialog = new FolderBrowserDialog
                {
                    SelectedPath = WebripperConfiguration.Instance.DownloadsFolder
                };
            DialogResult dialogResult = dialog.ShowDialog();

            if (dialogResult == DialogResult.OK)
            {
                // The folder is stored only after the write-permission check; otherwise the user
                // gets a message and the previous folder remains.
                if (CurrentUserPermissions.HasCurrentUserWritePermissionsToFolder(dialog.SelectedPath))
                {
                    ProjectModel.TargetFolder = dialog.SelectedPath;
                }
                else
                {
                    _windowManager.ShowMetroMessageBox(Resources.MISSING_FOLDER_PERMISSION);
                }
            }
        }

        public System.Collections.Generic.IList<SearchProvider> AvailableSearchProviders
        {
            // Returns the manager's provider list directly on every read.
            get { return SearchProviderManager.Instance.Providers; }
        }

        public void SetDescriptionResource(string resourceKey)
        {
            // Resolves the key and its "_TITLE" counterpart in the current resource culture.
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }
    }
}
