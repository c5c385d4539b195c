using System.ComponentModel;

namespace NCollector.Wizard.ViewModels
{
    /// <summary>
    /// ENum of filter types presented in the filter wizard
    /// </summary>
    public enum HtmlFilterType
    {
        /// <summary>
        /// Id is 0, so an unset filter type reads as Id.
        /// </summary>
        [Description("Id")]
        Id,
        [Description("Css class")]
        CssClass,
    }
}
