using System.Windows;

namespace NCollector.Views
{
    /// <summary>
    /// The license prompt, a window of its own because the licence check runs before the shell
    /// exists; installing a valid license closes it with a true dialog result.
    /// </summary>
    public partial class LicensePromptView : Window
    {
        public LicensePromptView()
        {
            InitializeComponent();
        }
    }
}
