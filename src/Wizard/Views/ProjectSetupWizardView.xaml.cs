/*
 * Code-behind for a wizard page view that focuses the name box once shown and passes description
 * keys to its view model.
 */
using System.Windows;
using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Interaction logic for ProjectSetupWizardView.xaml
    /// </summary>
    public partial class ProjectSetupWizardView : UserControl
    {
        public ProjectSetupWizardView()
        {
            InitializeComponent();
            // Focus waits for Loaded, when the control is in the visual tree.
            Loaded +=
                (sender, args) =>
                    {
                        txtName.Focus();
                    };
            // DataContext is read and cast each time a key arrives, so it must then be a
            // ProjectSetupWizardViewModel.
            WizardPageDescription.Attach(this, key => ((ProjectSetupWizardViewModel)DataContext).SetDescriptionResource(key));
        }
    }
}
