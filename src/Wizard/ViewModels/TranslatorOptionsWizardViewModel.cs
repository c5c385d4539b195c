/*
 * Wizard page for translator options. It holds no settings of its own: activation writes the page
 * title and the translator description into the shared wizard dialog, and SetDescriptionResource
 * replaces the description and title with the resource entries for a given key.
 */
using NCollector.Wizard.ViewModels.Interfaces;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.Properties;
using NCollector.ViewModels.Interfaces;
using NCollector.Wizard.Views;

namespace NCollector.Wizard.ViewModels
{
    public class TranslatorOptionsWizardViewModel : WizardPageViewModelBase, ITranslatorOptionsWizardViewModel
    {
        private readonly IWizardDialogViewModel _wizardDialogViewModel;

        public TranslatorOptionsWizardViewModel(IWizardDialogViewModel wizardDialogViewModel)
            :base(wizardDialogViewModel)
        {
            _wizardDialogViewModel = wizardDialogViewModel;
        }

        protected override void OnActivate()
        {
            _wizardDialogViewModel.Title = "Translator Options";
            _wizardDialogViewModel.Description = Resources.WIZ_TEXT_TRANSLATEOPTIONS;
            _wizardDialogViewModel.DescriptionTitle = Resources.WIZ_TEXT_TRANSLATEOPTIONS_TITLE;

            // The header is filled in before base.OnActivate runs.
            base.OnActivate();
        }

        public override string DownloadQueryValue
        {
            get { return "translator"; }
        }

        public void SetDescriptionResource(string resourceKey)
        {
            _wizardDialogViewModel.Description = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);
            // Uses the key with "_TITLE" appended; a missing resource yields null.
            _wizardDialogViewModel.DescriptionTitle = Resources.ResourceManager.GetString(resourceKey + "_TITLE", Resources.Culture);
        }
    }
}
