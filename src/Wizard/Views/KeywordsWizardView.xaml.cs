using System.Windows.Controls;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Interaction logic for KeywordsWizardView.xaml
    /// </summary>
    public partial class KeywordsWizardView : UserControl
    {
        public KeywordsWizardView()
        {
            // Loads the XAML; _currentKeywordField stays null until this has run.
            InitializeComponent();
        }
    }
}
