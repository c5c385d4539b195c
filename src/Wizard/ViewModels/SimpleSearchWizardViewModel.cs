/*
 * Wizard page for entering a search phrase for the provider already chosen in
 * ProjectModel.SelectedProvider. Activation titles the shared dialog after that provider and loads
 * the search-phrase description. SelectFolder offers a folder picker that starts at the configured
 * downloads folder and stores the choice as TargetFolder only when the current user can write to
 * it. SetDescriptionResource swaps the header text for a resource key.
 */
using System.Windows;
using System.Windows.Forms;
using Garsalix.Net.NCollector.ConfigurationRepository;
using Garsalix.Utils.Security;
using NCollector.Extensions;
using NCollector.Wizard.ViewModels.Interfaces;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.Properties;

namespace NCollector.Wizard.ViewModels
{
    public class SimpleSearchWizardViewModel : WizardPageViewModelBase, ISimpleSearchWizardViewModel
    {
        private readonly IWizardDialogViewModel _wizardDialogViewModel;
        private readonly IWindowManager _windowManager;

        public SimpleSearchWizardViewModel(IWizardDialogViewModel wizardDialogViewModel, IWindowManager windowManager)
            : base(wizardDialogViewModel)
        {
            _wizardDialogViewModel = wizardDialogViewModel;
            _windowManager = windowManager;
        }

        protected override void OnActivate()
        {
            // Requires SelectedProvider to be set before the page activates; a provider named
            // "Images" gives the title "Images Setup".
            _wizardDialogViewModel.Title = string.Format("{0} Setup", ProjectModel.SelectedProvider.ProviderName);
            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_SIMPLESEARCHPHRASE;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_SIMPLESEARCHPHRASE_TITLE;

            base.OnActivate();
        }

        public override string DownloadQueryValue
        {
            get { return "simplesearch"; }
        }

        public void SetDescriptionResource(string resourceKey)
        {
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            // The title text comes from the key with "_TITLE" appended.
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }

        public void SelectFolder()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog
            {
                SelectedPath = WebripperConfiguration.Instance.DownloadsFolder
            };
            // Cancelling the dialog leaves TargetFolder unchanged.
            DialogResult dialogResult = dialog.ShowDialog();

            if (dialogResult == DialogResult.OK)
            {
                // Without write permission, the user sees a message and the previous target folder
                // is kept.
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
    }
}
