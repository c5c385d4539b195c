namespace NCollector.Extensions
{
    using System.Windows;

    using Garsalix.Net.NCollector.ConfigurationRepository;

    using Caliburn.Micro;

    using NCollector.ViewModels;
    using NCollector.ViewModels.Interfaces;

    /// <summary>
    /// The ncollector studio specific window manager extensions.
    /// </summary>
    static public class WindowManagerExtensions
    {
        /// <summary>
        /// The show metro message box.
        /// </summary>
        /// <param name="this">
        /// The this.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="buttons">
        /// The buttons.
        /// </param>
        /// <returns>
        /// The <see cref="MessageBoxResult"/>.
        /// </returns>
        static public MessageBoxResult ShowMetroMessageBox(
            this IWindowManager @this, 
            string message, 
            string title, 
            MessageBoxButton buttons)
        {
            // Shows a modal message box while the shell overlay dims the main window, and returns
            // the button the user chose.
            MessageBoxResult result;

            IShellViewModel shellViewModel = IoC.Get<IShellViewModel>();

            // The finally block hides the overlay even when building or showing the dialog throws,
            // so the shell is never left covered.
            try
            {
                shellViewModel.ShowOverlay();

                MetroMessageBoxViewModel model = new MetroMessageBoxViewModel(message, title, buttons);

                // ShowDialog blocks until the dialog closes, so Result is read only after the user
                // has answered.
                @this.ShowDialog(model);
                result = model.Result;
            }
            finally
            {
                shellViewModel.HideOverlay();
            }

            return result;
        }

        /// <summary>
        /// The show metro message box.
        /// </summary>
        /// <param name="this">
        /// the this.
        /// </param>
        /// <param name="message">
        /// the message.
        /// </param>
        static public void ShowMetroMessageBox(this IWindowManager @this, string message)
        {
            // Informational variant with a fixed "System Message" title and only an OK button.
            ShowMetroMessageBox(@this, message, "System Message", MessageBoxButton.OK);
        }
    }
}
