using System.Windows.Controls;

namespace NCollector.Views
{
    /// <summary>
    /// Asks whether to stop the project that runs, or to reconfigure it.
    /// </summary>
    public partial class StopConfirmView : UserControl
    {
        public StopConfirmView()
        {
            InitializeComponent();
        }
    }
}
