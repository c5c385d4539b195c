/*
 * Code-behind for the wizard dialog that writes an info log entry before loading its XAML and
 * contains no other logic.
 */
using System.Windows.Controls;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Interaction logic for WizardDialogView.xaml
    /// </summary>
    public partial class WizardDialogView : UserControl
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(WizardDialogView));

        public WizardDialogView()
        {
            Log.InfoMessage("Constructing wizard dialog view");
            InitializeComponent();
        }
    }
}
