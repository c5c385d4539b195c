namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the search page
    /// </summary>
    public interface ISearchWizardViewModel : IWizardPageViewModelBase
    {
    }
}
