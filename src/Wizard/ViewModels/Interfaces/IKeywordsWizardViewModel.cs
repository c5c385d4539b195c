namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the keyword filters page
    /// </summary>
    public interface IKeywordsWizardViewModel : IWizardPageViewModelBase
    {
    }
}
