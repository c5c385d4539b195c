using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Search page for the provider chosen on the home screen: phrase, name, folder and options.
    /// </summary>
    public partial class SimpleSearchWizardView : UserControl
    {
        public SimpleSearchWizardView()
        {
            InitializeComponent();
            WizardPageDescription.Attach(this, key => ((SimpleSearchWizardViewModel)DataContext).SetDescriptionResource(key));
        }
    }
}
