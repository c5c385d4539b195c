// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>Shows view models in windows.</summary>
    public interface IWindowManager
    {
        /// <summary>Shows the view model's view in a modal window; returns the dialog result it closed with.</summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>Shows the view model's view in a window without waiting.</summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
