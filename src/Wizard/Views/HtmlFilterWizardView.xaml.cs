using System.Windows.Controls;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Dialog asking for an element id or CSS class to filter on.
    /// </summary>
    public partial class HtmlFilterWizardView : UserControl
    {
        public HtmlFilterWizardView()
        {
            InitializeComponent();
        }
    }
}
