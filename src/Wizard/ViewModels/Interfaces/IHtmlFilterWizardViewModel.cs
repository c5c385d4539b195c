namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Main interface for html filter wizard view model
    /// </summary>
    public interface IHtmlFilterWizardViewModel
    {
        /// <summary>
        /// Value is matched as the kind FilterType names: an Id or a Css class.
        /// </summary>
        string Value { get; set; }
        HtmlFilterType FilterType { get; set; }
    }
}
