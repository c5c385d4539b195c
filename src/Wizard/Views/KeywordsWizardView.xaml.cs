/*
 * Code-behind that forwards description keys from WizardPageDescription to
 * KeywordsWizardViewModel.SetDescriptionResource; DataContext is cast on each call, so it must be
 * that type by then.
 */
using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Interaction logic for KeywordsWizardView.xaml
    /// </summary>
    public partial class KeywordsWizardView : UserControl
    {
        public KeywordsWizardView()
        {
            InitializeComponent();
            WizardPageDescription.Attach(this, key => ((KeywordsWizardViewModel)DataContext).SetDescriptionResource(key));
        }
    }
}
