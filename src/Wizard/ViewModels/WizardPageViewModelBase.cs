using Caliburn.Micro;
using NCollector.Model;
using NCollector.Wizard.ViewModels.Interfaces;

namespace NCollector.Wizard.ViewModels
{
    /// <summary>
    /// Base of the wizard's pages: each page edits the project model of the wizard dialog it
    /// belongs to.
    /// </summary>
    public abstract class WizardPageViewModelBase : Screen, IWizardPageViewModelBase
    {
        private readonly IWizardDialogViewModel _wizardDialogViewModel;

        protected WizardPageViewModelBase(IWizardDialogViewModel wizardDialogViewModel)
        {
            _wizardDialogViewModel = wizardDialogViewModel;
        }

        /// <summary>
        /// The project being edited: the wizard dialog's, so every page sees the same one.
        /// </summary>
        public ProjectModel ProjectModel
        {
            get { return _wizardDialogViewModel.ProjectModel; }
        }

        /// <summary>
        /// The dialog may have been given another project since this page was last shown, so the
        /// view reads the model and every value derived from it again on every activation.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            Refresh();
        }

        /// <summary>
        /// Whether the wizard may leave this page for the next one; true unless a page checks
        /// something.
        /// </summary>
        public virtual bool CanMoveToNextPage()
        {
            return true;
        }

        /// <summary>
        /// A note on what the full version adds to this page; empty unless a page has one.
        /// </summary>
        public virtual string LiteVersionInformation
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The page's key, for instance "setup" or "keywords".
        /// </summary>
        public abstract string DownloadQueryValue { get; }
    }
}
