using System.Windows;
using System.Windows.Input;
using NCollector.ViewModels;

namespace NCollector.Views
{
    /// <summary>
    /// Shows one image of the project; the left and right arrow keys page through the others.
    /// </summary>
    public partial class ImageViewerView : Window
    {
        public ImageViewerView()
        {
            InitializeComponent();
            Loaded += (sender, args) => Focus();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ((ImageViewerViewModel)DataContext).HandleShortcut(e);
            // The arrows page through the images instead of moving the focus between the buttons.
            e.Handled = e.Key == Key.Left || e.Key == Key.Right;
        }
    }
}
