using System.Windows.Controls;

namespace NCollector.Views
{
    /// <summary>
    /// Offers an update; Install downloads and installs it.
    /// </summary>
    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            InitializeComponent();
        }
    }
}
