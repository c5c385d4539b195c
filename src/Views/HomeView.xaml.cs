using System.Windows;
using System.Windows.Controls;
using NCollector.Model;

namespace NCollector.Views
{
    /// <summary>
    /// The home screen's tiles: a click starts the tile, a drop starts it on what was dropped.
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }

        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            ((TileModel)((FrameworkElement)sender).DataContext).Start();
        }

        private void Tile_Drop(object sender, DragEventArgs e)
        {
            ((TileModel)((FrameworkElement)sender).DataContext).ItemDropped(e);
        }
    }
}
