using System.Windows.Controls;

namespace NCollector.Views
{
    /// <summary>
    /// The studio's message box: a message, a title and the buttons its view model makes visible.
    /// </summary>
    public partial class MetroMessageBoxView : UserControl
    {
        public MetroMessageBoxView()
        {
            InitializeComponent();
        }
    }
}
