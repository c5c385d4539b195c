using System.Windows;

namespace NCollector.Views
{
    /// <summary>
    /// The studio's window: the active screen, and the overlay that dims it behind dialogs.
    /// </summary>
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
