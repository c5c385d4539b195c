namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the project setup page (name, folder, start addresses and domains)
    /// </summary>
    public interface IProjectSetupWizardViewModel : IWizardPageViewModelBase
    {
    }
}
