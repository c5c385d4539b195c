using System.Windows;
using Caliburn.Micro;

namespace NCollector.ViewModels
{
    /// <summary>
    /// Modal message box in the studio's own style. It shows the buttons of the given
    /// MessageBoxButton, and Result holds the one the user chose.
    /// </summary>
    public class MetroMessageBoxViewModel : Screen
    {
        private readonly MessageBoxButton _buttons;

        public MetroMessageBoxViewModel(string message, string title, MessageBoxButton buttons)
        {
            _buttons = buttons;
            Message = message;
            Title = title;
            DisplayName = title;
            // Closing the box without a button counts as OK when OK is the only button, as No for
            // a yes/no question, and as Cancel otherwise.
            Result = buttons == MessageBoxButton.OK ? MessageBoxResult.OK
                : buttons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
        }

        /// <summary>
        /// The text of the message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The title of the box.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// The button the user chose.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        public bool IsOkButtonVisible
        {
            get { return _buttons == MessageBoxButton.OK || _buttons == MessageBoxButton.OKCancel; }
        }

        public bool IsCancelButtonVisible
        {
            get { return _buttons == MessageBoxButton.OKCancel || _buttons == MessageBoxButton.YesNoCancel; }
        }

        public bool IsYesButtonVisible
        {
            get { return _buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel; }
        }

        public bool IsNoButtonVisible
        {
            get { return IsYesButtonVisible; }
        }

        public void Ok()
        {
            Close(MessageBoxResult.OK, true);
        }

        public void Cancel()
        {
            Close(MessageBoxResult.Cancel, false);
        }

        public void Yes()
        {
            Close(MessageBoxResult.Yes, true);
        }

        public void No()
        {
            Close(MessageBoxResult.No, false);
        }

        private void Close(MessageBoxResult result, bool dialogResult)
        {
            Result = result;
            TryClose(dialogResult);
        }
    }
}
