// Stand-in for Awesomium.Windows.Controls (the embedded browser engine): only the members the
// studio calls, written from its callers.
using System;

namespace Awesomium.Windows.Controls
{
    /// <summary>
    /// Carries the address of the page an event is about.
    /// </summary>
    public class UrlEventArgs : EventArgs
    {
        public UrlEventArgs(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }
    }
}
