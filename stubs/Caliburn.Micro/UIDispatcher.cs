// Stand-in for Caliburn.Micro: written from its callers; the WPF dispatcher behind Execute, kept
// apart so that Execute loads where WPF is absent.
using System;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    internal static class UIDispatcher
    {
        internal static void Initialize(out Func<bool> checkAccess, out Action<System.Action> invoke, out Action<System.Action> beginInvoke)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            checkAccess = dispatcher.CheckAccess;
            invoke = action => dispatcher.Invoke(action);
            beginInvoke = action => dispatcher.BeginInvoke(action);
        }
    }
}
