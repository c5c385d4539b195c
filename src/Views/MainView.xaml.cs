using System.Windows.Controls;

namespace NCollector.Views
{
    /// <summary>
    /// The project library beside the active screen (home, project or wizard).
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
