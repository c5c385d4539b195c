namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the page of file extensions and image sizes
    /// </summary>
    public interface IExtensionsWizardViewModel : IWizardPageViewModelBase
    {
    }
}
