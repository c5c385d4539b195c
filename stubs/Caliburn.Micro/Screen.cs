// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
// Screen holds no WPF type: the window manager hands it its view and a way to close it.
using System;

namespace Caliburn.Micro
{
    /// <summary>Something that can be activated.</summary>
    public interface IActivate
    {
        /// <summary>Whether it is active.</summary>
        bool IsActive { get; }

        /// <summary>Activates it.</summary>
        void Activate();
    }

    /// <summary>Something that can be deactivated or closed.</summary>
    public interface IDeactivate
    {
        /// <summary>Deactivates it, closing it too when <paramref name="close"/> is set.</summary>
        void Deactivate(bool close);
    }

    /// <summary>A view model with a life cycle (activation, deactivation, closing) and a view.</summary>
    public class Screen : PropertyChangedBase, IActivate, IDeactivate
    {
        private bool _isActive;
        private bool _isInitialized;
        private string _displayName;
        private object _view;

        /// <summary>Closes the window showing this screen with a dialog result; set by the window manager.</summary>
        internal Action<bool?> CloseView;

        /// <summary>Creates a screen named after its type.</summary>
        public Screen()
        {
            _displayName = GetType().FullName;
        }

        /// <summary>The name shown for this screen (a window's title when the model has no Title).</summary>
        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>Whether the screen is active.</summary>
        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                _isActive = value;
                NotifyOfPropertyChange(() => IsActive);
            }
        }

        void IActivate.Activate()
        {
            if (IsActive)
            {
                return;
            }
            _isInitialized = true;
            IsActive = true;
            OnActivate();
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(_isInitialized && close))
            {
                return;
            }
            IsActive = false;
            OnDeactivate(close);
            if (close)
            {
                _view = null;
                CloseView = null;
            }
        }

        /// <summary>Called when the screen is activated.</summary>
        protected virtual void OnActivate()
        {
        }

        /// <summary>Called when the screen is deactivated; <paramref name="close"/> tells whether it closes.</summary>
        protected virtual void OnDeactivate(bool close)
        {
        }

        /// <summary>Called when the view has loaded, with that view.</summary>
        protected virtual void OnViewLoaded(object view)
        {
        }

        /// <summary>Tells the callback whether the screen may close (its window asks before closing); yes by default.</summary>
        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>The view attached to this screen (the window, when it is shown in one), or null.</summary>
        public virtual object GetView(object context = null)
        {
            return _view;
        }

        /// <summary>
        /// Closes the screen: the window showing it closes with the given dialog result; with no
        /// window the screen is deactivated and closed.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            var closeView = CloseView;
            if (closeView != null)
            {
                Execute.OnUIThread(() => closeView(dialogResult));
            }
            else
            {
                ((IDeactivate) this).Deactivate(true);
            }
        }

        internal void AttachView(object view)
        {
            _view = view;
        }

        internal void ViewLoaded(object view)
        {
            OnViewLoaded(view);
        }
    }
}
