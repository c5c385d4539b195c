/*
 * Code-behind that focuses the search phrase box each time the view loads and forwards description
 * keys to SearchWizardViewModel.SetDescriptionResource through a cast of DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Interaction logic for SearchWizardView.xaml
    /// </summary>
    public partial class SearchWizardView : UserControl
    {
        public SearchWizardView()
        {
            InitializeComponent();
            Loaded += (sender, args) => SearchPhrase.Focus();
            WizardPageDescription.Attach(this, key => ((SearchWizardViewModel)DataContext).SetDescriptionResource(key));
        }

    }
}
