// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System;

namespace Caliburn.Micro
{
    /// <summary>Runs actions on the UI thread once a dispatcher is set; until then, inline on the caller.</summary>
    public static class Execute
    {
        private static Func<bool> _checkAccess;
        private static Action<System.Action> _invoke;
        private static Action<System.Action> _beginInvoke;

        /// <summary>Takes the calling thread's dispatcher as the UI thread's; the App calls it at startup.</summary>
        public static void InitializeWithDispatcher()
        {
            UIDispatcher.Initialize(out _checkAccess, out _invoke, out _beginInvoke);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void OnUIThread(this System.Action action)
        {
            if (_invoke == null || _checkAccess())
            {
                action();
            }
            else
            {
                _invoke(action);
            }
        }

        /// <summary>Queues the action on the UI thread without waiting (inline when there is no dispatcher).</summary>
        public static void BeginOnUIThread(this System.Action action)
        {
            if (_beginInvoke == null)
            {
                action();
            }
            else
            {
                _beginInvoke(action);
            }
        }
    }
}
