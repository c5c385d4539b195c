/*
 * Finds and applies program updates through NAppUpdate's shared UpdateManager. CheckForUpdates
 * runs FindUpdate on a worker thread, which points the manager at the configured feed and keeps
 * the version and description the feed reader reports. Only on success does it show this view
 * model as a dialog on the UI thread. Install then runs ApplyUpdate on a worker thread against the
 * same manager, so it depends on FindUpdate having configured and checked it first. IsDownloading
 * drives CanInstall and CanCancel, disabling both actions while work is under way.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Garsalix.Utils.Interfaces;
using NAppUpdate.Framework;
using NCollector.Updater;

namespace NCollector.ViewModels
{
    /// <summary>
    /// Checks the update feed (the "UpdateFeedUrl" setting of the program's configuration) and,
    /// when an update applies, offers it; accepting downloads it, runs its installer silently and
    /// closes the studio.
    /// </summary>
    public class UpdateViewModel : Screen
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(UpdateViewModel));
        private readonly IWindowManager _windowManager;
        private string _updateVersion;
        private string _updateDescription;
        private bool _isDownloading;
        private bool _updateFailed;

        public UpdateViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            DisplayName = "Update available";
        }

        public string UpdateVersion
        {
            get { return _updateVersion; }
            set
            {
                _updateVersion = value;
                NotifyOfPropertyChange(() => UpdateVersion);
            }
        }

        public string UpdateDescription
        {
            get { return _updateDescription; }
            set
            {
                _updateDescription = value;
                NotifyOfPropertyChange(() => UpdateDescription);
            }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                _isDownloading = value;
                NotifyOfPropertyChange(() => IsDownloading);
                // CanInstall and CanCancel have no fields of their own, so their change is raised
                // here along with the flag they derive from.
                NotifyOfPropertyChange(() => CanInstall);
                NotifyOfPropertyChange(() => CanCancel);
            }
        }

        public bool UpdateFailed
        {
            get { return _updateFailed; }
            set
            {
                _updateFailed = value;
                NotifyOfPropertyChange(() => UpdateFailed);
            }
        }

        /// <summary>
        /// Checks the feed in the background and shows this dialog only when an update applies;
        /// no update, or a feed that can't be reached, is only logged.
        /// </summary>
        public void CheckForUpdates()
        {
            // Read on the calling thread; a missing setting gives null, which FindUpdate treats as
            // no feed configured.
            var feedUrl = ConfigurationManager.AppSettings["UpdateFeedUrl"];
            Task.Run(() =>
            {
                if (FindUpdate(feedUrl))
                {
                    // ShowDialog is modal and needs the UI thread, hence the marshalling from the
                    // worker.
                    Execute.OnUIThread(() => _windowManager.ShowDialog(this));
                }
            });
        }

        public bool CanInstall
        {
            get { return !IsDownloading; }
        }

        /// <summary>
        /// Downloads the update and runs it; the studio then closes for the installer.
        /// </summary>
        public async void Install()
        {
            // Clearing the failure first hides an earlier failure's message when installing is
            // retried.
            UpdateFailed = false;
            IsDownloading = true;
            var installed = await Task.Run(() => ApplyUpdate());
            IsDownloading = false;
            if (!installed)
            {
                UpdateFailed = true;
                return;
            }
            // Only a successful start of the installer closes the dialog with a true result and
            // then ends the studio. A failure leaves the dialog open with UpdateFailed set.
            TryClose(true);
            ShutDown();
        }

        public bool CanCancel
        {
            get { return !IsDownloading; }
        }

        public void Cancel()
        {
            TryClose(false);
        }

        private bool FindUpdate(string feedUrl)
        {
            if (string.IsNullOrEmpty(feedUrl))
            {
                Log.InfoMessage("No update feed is configured.");
                return false;
            }
            var reader = new InstallerAwareAppcastReader();
            // The manager is a process-wide singleton, so each check reconfigures it. The reader
            // is kept locally so the found version and description can be read from it afterwards.
            UpdateManager.Instance.UpdateSource = feedUrl;
            UpdateManager.Instance.UpdateFeedReader = reader;
            try
            {
                // An empty result is not an error, only no update. Exceptions from the feed are
                // logged and also give false, so the dialog never appears for them.
                if (UpdateManager.Instance.CheckForUpdates().Count == 0)
                {
                    Log.InfoMessage(string.Format("No update is available at \"{0}\".", feedUrl));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("Unable to check for updates at \"{0}\".", feedUrl), ex);
                return false;
            }
            UpdateVersion = reader.Version;
            UpdateDescription = reader.Description;
            Log.InfoMessage(string.Format("Update {0} is available.", reader.Version));
            return true;
        }

        private bool ApplyUpdate()
        {
            try
            {
                // ApplyUpdates runs only when PrepareUpdates reports success. Any false result or
                // exception ends in false, which Install turns into UpdateFailed.
                if (UpdateManager.Instance.PrepareUpdates() && UpdateManager.Instance.ApplyUpdates())
                {
                    Log.InfoMessage(string.Format("Update {0} is being installed.", UpdateVersion));
                    return true;
                }
                Log.ErrorMessage(string.Format("Update {0} could not be downloaded or installed.", UpdateVersion));
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("Update {0} could not be installed.", UpdateVersion), ex);
            }
            return false;
        }

        /// <summary>
        /// Kept apart so that the class loads where WPF does not.
        /// </summary>
        private static void ShutDown()
        {
            Application.Current.Shutdown();
        }
    }
}
