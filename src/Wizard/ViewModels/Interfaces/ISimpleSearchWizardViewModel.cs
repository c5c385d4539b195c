namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the search page of one chosen provider
    /// </summary>
    public interface ISimpleSearchWizardViewModel : IWizardPageViewModelBase
    {
    }
}
