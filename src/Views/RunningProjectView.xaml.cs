using System.Windows.Controls;

namespace NCollector.Views
{
    /// <summary>
    /// The screen of the project that runs: its figures, and Pause, Resume and Stop.
    /// </summary>
    public partial class RunningProjectView : UserControl
    {
        public RunningProjectView()
        {
            InitializeComponent();
        }
    }
}
