namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the parser options and HTML filters page
    /// </summary>
    public interface IParserOptionsWizardViewModel : IWizardPageViewModelBase
    {
    }
}
