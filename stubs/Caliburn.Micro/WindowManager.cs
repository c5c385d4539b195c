// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows a view model in a window: its located view, bound by the conventions, is the window
    /// itself when it is a Window, or is wrapped in a new one. The model is activated while it is
    /// shown and closed with the window.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>Shows the view model's view in a modal window; returns the dialog result given to TryClose (or set on the window).</summary>
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        /// <summary>Shows the view model's view in a window without waiting.</summary>
        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        /// <summary>Creates the window for the view model, bound, activated and owned by the active window.</summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight, DataContext = rootModel };
            if (!BindingOperations.IsDataBound(window, Window.TitleProperty) && string.IsNullOrEmpty(window.Title))
            {
                var title = ViewModelBinder.FindProperty(rootModel.GetType(), "Title") != null ? "Title"
                    : ViewModelBinder.FindProperty(rootModel.GetType(), "DisplayName") != null ? "DisplayName" : null;
                if (title != null)
                {
                    window.SetBinding(Window.TitleProperty, new Binding(title) { Mode = BindingMode.OneWay });
                }
            }
            var owner = InferOwnerOf(window);
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (window != view)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value, null);
            }
            var screen = rootModel as Screen;
            if (screen != null)
            {
                screen.AttachView(window);
                screen.CloseView = result =>
                {
                    if (isDialog && result.HasValue)
                    {
                        window.DialogResult = result;
                    }
                    else
                    {
                        window.Close();
                    }
                };
                var confirmed = false;
                window.Closing += (sender, e) =>
                {
                    if (confirmed)
                    {
                        return;
                    }
                    var answered = false;
                    var canClose = false;
                    var asking = true;
                    screen.CanClose(result =>
                    {
                        if (asking)
                        {
                            answered = true;
                            canClose = result;
                        }
                        else if (result)
                        {
                            confirmed = true;
                            Execute.OnUIThread(window.Close);
                        }
                    });
                    asking = false;
                    e.Cancel = !answered || !canClose;
                };
            }
            (rootModel as IActivate)?.Activate();
            var deactivate = rootModel as IDeactivate;
            if (deactivate != null)
            {
                window.Closed += (sender, e) => deactivate.Deactivate(true);
            }
            return window;
        }

        /// <summary>The window that should own a new window: the active one, else the visible main window.</summary>
        protected virtual Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }
            var active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
                ?? (application.MainWindow != null && application.MainWindow.IsVisible ? application.MainWindow : null);
            return active == window ? null : active;
        }
    }
}
