/*
 * Backs an authentication dialog with two tabs: a cookie tab that holds an embedded browser, and
 * an HTTP tab for a user name and password. Selecting the cookie tab publishes
 * EmbeddedBrowserUsedMessage and points the browser at Url. CanComplete is re-evaluated on tab
 * changes and when DocumentIsReady is called. Complete copies the password from the view and, when
 * the cookie page is live and loaded, captures the browser's current address and cookies into Url
 * and Cookie, then closes with true. The view reference only exists after OnViewLoaded, so until
 * then CanComplete is false and nothing is read from the view.
 */
using System;
using System.Windows;
using NCollector.ViewModels.Messages;
using Caliburn.Micro;
using NCollector.Model;
using NCollector.Wizard.ViewModels.Interfaces;
using NCollector.Wizard.Views;
using Garsalix.Utils;
using Garsalix.Utils.Interfaces;

namespace NCollector.Wizard.ViewModels
{
    public class AuthenticationBrowserViewModel : Screen, IAuthenticationBrowserViewModel
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(AuthenticationBrowserViewModel));
        private readonly IEventAggregator _events;
        /// <summary>
        /// Set in OnViewLoaded with an "as" cast, so it stays null for any other view type; every
        /// member that touches the view checks it first.
        /// </summary>
        private AuthenticationBrowserView _view;
        private int _selectedTabIndex;
        private string _userName;
        private string _password;
        private string _url;

        public AuthenticationBrowserViewModel(IEventAggregator events)
        {
            _events = events;
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                NotifyOfPropertyChange(() => SelectedTabIndex);
                // Navigation happens only when the cookie tab is selected. Url must parse as an
                // absolute URI, otherwise the Uri constructor throws; the failure is logged with
                // the URL and rethrown.
                if (_view != null && _view.CookieAuthenticationTab.IsSelected)
                {
                    _events.BeginPublishOnUIThread(new EmbeddedBrowserUsedMessage());
                    try
                    {
                        _view.AuthenticationBrowser.Source = new Uri(Url);
                    }
                    catch (Exception e)
                    {
                        Log.ErrorMessage(string.Format("Failed to navigate webrowser to {0}", Url), e);
                        throw;
                    }
                }
                // Raised on every tab change, because which tab is selected decides whether the
                // dialog can complete.
                NotifyOfPropertyChange(() => CanComplete);
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                // IsCookieAuthenticationEnabled is computed from Url, so its bindings are
                // refreshed here.
                NotifyOfPropertyChange(() => IsCookieAuthenticationEnabled);
            }
        }

        public string Cookie { get; set; }

        public string UserName
        {
            get { return _userName; }
            set
            { 
                _userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            { 
                _password = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        /// <summary>
        /// Title of view
        /// </summary>
        public string Title
        {
            get { return "Authentication"; }
        }


        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as AuthenticationBrowserView;
            // Assigning the value to itself re-runs the setter now that _view exists, so an
            // initially selected cookie tab navigates and CanComplete is refreshed.
            SelectedTabIndex = SelectedTabIndex;
        }

        /// <summary>
        /// Called when the embedded page finishes loading; CanComplete reads the browser's
        /// IsDocumentReady, which raises no property change of its own here.
        /// </summary>
        public void DocumentIsReady()
        {
            NotifyOfPropertyChange(() => CanComplete);
        }

        public bool IsCookieAuthenticationEnabled
        {
            get { return Url.StartsWith("http://") || Url.StartsWith("https://"); }
        }

        public bool CanComplete
        {
            get
            {
                // The HTTP tab allows completion at once; the cookie tab also needs a web URL and
                // a fully loaded document.
                return _view != null && 
                    ((IsCookieAuthenticationEnabled && _view.CookieAuthenticationTab.IsSelected && _view.AuthenticationBrowser.IsDocumentReady) 
                        || _view.HttpAuthenticationTab.IsSelected);
            }
        }

        public void Complete()
        {
            // Details are copied before closing, so a caller that sees a true dialog result can
            // read them from this object.
            UpdateAuthenticationDetails();

            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        private void UpdateAuthenticationDetails()
        {
            if (_view == null)
            {
                return;
            }

            // The password is read straight from the view's password control rather than through a
            // binding.
            Password = _view.Password.Password;

            if (IsCookieAuthenticationEnabled && _view.CookieAuthenticationTab.IsSelected && _view.AuthenticationBrowser.IsLive &&
                _view.AuthenticationBrowser.IsDocumentReady)
            {
                // Takes the address the browser ended on, for example after a redirect, and the
                // cookies that page script can see through document.cookie.
                Url = _view.AuthenticationBrowser.Source.AbsoluteUri;
                Cookie = (string)_view.AuthenticationBrowser.ExecuteJavascriptWithResult("document.cookie");
            }
        }
    }
}
