using System.Windows.Controls;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Dialog for pasting start addresses, one per line.
    /// </summary>
    public partial class ImportUrlsView : UserControl
    {
        public ImportUrlsView()
        {
            InitializeComponent();
        }
    }
}
