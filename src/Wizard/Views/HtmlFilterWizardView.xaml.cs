using System.Windows;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Dialog asking for an element id or CSS class to filter on.
    /// </summary>
    public partial class HtmlFilterWizardView : Window
    {
        public HtmlFilterWizardView()
        {
            InitializeComponent();
        }
    }
}
