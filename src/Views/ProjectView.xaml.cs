using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NCollector.Model;
using NCollector.ViewModels;

namespace NCollector.Views
{
    /// <summary>
    /// A project of the library: its settings, the files and images a run found, and the offline
    /// browser. The view model switches tabs, the busy indicator and the browser by name.
    /// </summary>
    public partial class ProjectView : UserControl
    {
        public ProjectView()
        {
            InitializeComponent();
        }

        private ProjectViewModel ViewModel
        {
            get { return (ProjectViewModel)DataContext; }
        }

        private void OnRowsSelected(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.RowsSelected(((DataGrid)sender).SelectedItems);
        }

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            ViewModel.ExecuteFilterView(e);
        }

        private void OnOpenLinkDirectory(object sender, RoutedEventArgs e)
        {
            // Wired here because the view model has two OpenLinkDirectory methods.
            ViewModel.OpenLinkDirectory();
        }

        private void OnImageDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var image = ((ListBox)sender).SelectedItem as ImageFileModel;
            if (image != null)
            {
                ViewModel.ViewImage(image);
            }
        }
    }
}
