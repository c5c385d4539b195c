namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Main interface for import urls view model
    /// </summary>
    public interface IImportUrlsViewModel
    {
        /// <summary>
        /// All URLs travel as one string; this interface fixes no separator between them.
        /// </summary>
        string Urls { get; set; }
    }
}
