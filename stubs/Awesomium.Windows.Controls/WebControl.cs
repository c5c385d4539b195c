// Stand-in for Awesomium.Windows.Controls (the embedded browser engine): only the members the
// studio calls, written from its callers, built on WPF's own WebBrowser control.
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Awesomium.Windows.Controls
{
    /// <summary>
    /// A browser control: shows the page at Source and tells when its address changes and when
    /// its document has loaded.
    /// </summary>
    public class WebControl : ContentControl, IDisposable
    {
        private readonly WebBrowser _browser = new WebBrowser();
        private Uri _address;
        private bool _disposed;

        public WebControl()
        {
            Content = _browser;
            _browser.Navigating += OnNavigating;
            _browser.Navigated += OnNavigated;
            _browser.LoadCompleted += OnLoadCompleted;
        }

        /// <summary>
        /// Raised when the browser has moved to another address.
        /// </summary>
        public event EventHandler<UrlEventArgs> AddressChanged;

        /// <summary>
        /// Raised when the current document has loaded.
        /// </summary>
        public event EventHandler<UrlEventArgs> DocumentReady;

        /// <summary>
        /// Address of the current page; setting it navigates there.
        /// </summary>
        public Uri Source
        {
            get { return _address; }
            set
            {
                _address = value;
                _browser.Source = value;
            }
        }

        /// <summary>
        /// True while the control is shown and not disposed.
        /// </summary>
        public bool IsLive
        {
            get { return !_disposed && _browser.IsLoaded; }
        }

        /// <summary>
        /// True once the current document has loaded, false while navigating.
        /// </summary>
        public bool IsDocumentReady { get; private set; }

        public bool CanGoBack()
        {
            return !_disposed && _browser.CanGoBack;
        }

        public bool CanGoForward()
        {
            return !_disposed && _browser.CanGoForward;
        }

        public void GoBack()
        {
            _browser.GoBack();
        }

        public void GoForward()
        {
            _browser.GoForward();
        }

        /// <summary>
        /// Evaluates the script in the current page and returns its result.
        /// </summary>
        public object ExecuteJavascriptWithResult(string script)
        {
            return _browser.InvokeScript("eval", script);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                IsDocumentReady = false;
                _browser.Dispose();
            }
        }

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            IsDocumentReady = false;
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            _address = e.Uri;
            var handler = AddressChanged;
            if (handler != null)
            {
                handler(this, new UrlEventArgs(e.Uri));
            }
        }

        private void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            IsDocumentReady = true;
            var handler = DocumentReady;
            if (handler != null)
            {
                handler(this, new UrlEventArgs(e.Uri));
            }
        }
    }
}
