using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Parser options page: parse and JavaScript options and the HTML filter list.
    /// </summary>
    public partial class ParserOptionsWizardView : UserControl
    {
        public ParserOptionsWizardView()
        {
            InitializeComponent();
            WizardPageDescription.Attach(this, key => ((ParserOptionsWizardViewModel)DataContext).SetDescriptionResource(key));
        }
    }
}
