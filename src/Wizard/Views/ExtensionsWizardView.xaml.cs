/*
 * Code-behind that forwards description keys from WizardPageDescription to
 * ExtensionsWizardViewModel.SetDescriptionResource; DataContext is cast on each call, so it must
 * be that type by then.
 */
using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Interaction logic for ExtensionsWizardView.xaml
    /// </summary>
    public partial class ExtensionsWizardView : UserControl
    {
        public ExtensionsWizardView()
        {
            InitializeComponent();
            WizardPageDescription.Attach(this, key => ((ExtensionsWizardViewModel)DataContext).SetDescriptionResource(key));
        }
    }
}
