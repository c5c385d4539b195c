namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the translator options page
    /// </summary>
    public interface ITranslatorOptionsWizardViewModel : IWizardPageViewModelBase
    {
    }
}
