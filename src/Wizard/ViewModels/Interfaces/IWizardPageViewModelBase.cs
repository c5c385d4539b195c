namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for wizard page view models
    /// </summary>
    public interface IWizardPageViewModelBase
    {
        /// <summary>
        /// Asked whether the wizard may advance past this page; it is a method, so it is evaluated
        /// on every call.
        /// </summary>
        bool CanMoveToNextPage();
        string LiteVersionInformation { get; }
        string DownloadQueryValue { get; }
    }
}
