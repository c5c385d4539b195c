/*
 * Dialog model for pasting URLs, one per line, with an editable title that defaults to "Import".
 * Import closes with true and Cancel with false; the caller reads Urls afterwards.
 */
using Caliburn.Micro;
using NCollector.Wizard.ViewModels.Interfaces;

namespace NCollector.Wizard.ViewModels
{
    public class ImportUrlsViewModel : Screen, IImportUrlsViewModel
    {
        private string _title = "Import";
        private string _urls;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(()=> Title);
            }
        }

        /// <summary>
        /// URLs to add to download queue - one url per line
        /// </summary>
        public string Urls
        {
            get { return _urls; }
            set
            {
                // Setting the same text again raises no notification.
                if (value == _urls) return;
                _urls = value;
                NotifyOfPropertyChange(()=> Urls);
            }
        }

        public void Import()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
