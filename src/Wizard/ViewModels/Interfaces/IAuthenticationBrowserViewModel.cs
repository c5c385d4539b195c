namespace NCollector.Wizard.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for the view model used by the authentication browser
    /// </summary>
    public interface IAuthenticationBrowserViewModel
    {
        string Url { get; set; }
        /// <summary>
        /// Cookie is kept apart from UserName and Password, in line with the cookie and HTTP
        /// authentication types.
        /// </summary>
        string Cookie { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
    }
}
