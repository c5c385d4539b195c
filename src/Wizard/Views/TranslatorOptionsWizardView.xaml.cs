using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Translator options page: which files get their links rewritten, and what is removed.
    /// </summary>
    public partial class TranslatorOptionsWizardView : UserControl
    {
        public TranslatorOptionsWizardView()
        {
            InitializeComponent();
            WizardPageDescription.Attach(this, key => ((TranslatorOptionsWizardViewModel)DataContext).SetDescriptionResource(key));
        }
    }
}
