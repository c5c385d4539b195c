// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>Finds the view of a view model by name: …ViewModels.XViewModel → …Views.XView, in the view model's assembly.</summary>
    public static class ViewLocator
    {
        /// <summary>
        /// The screen's own view when it can be shown again at <paramref name="displayLocation"/>,
        /// else a new instance of the view named after the model's type.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var cached = (model as Screen)?.GetView(context) as FrameworkElement;
            if (cached != null && !(cached is Window) && (cached.Parent == null || cached.Parent == displayLocation))
            {
                return cached;
            }
            return LocateForModelType(model.GetType(), displayLocation, context);
        }

        /// <summary>A new instance of the view named after the model type, or a TextBlock saying none exists.</summary>
        public static UIElement LocateForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            var name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "Model".Length);
            }
            var viewType = name == modelType.FullName ? null : modelType.Assembly.GetType(name);
            if (viewType == null || !typeof(UIElement).IsAssignableFrom(viewType))
            {
                return new TextBlock { Text = "Cannot find view for " + modelType + "." };
            }
            return (UIElement) Activator.CreateInstance(viewType);
        }
    }

    /// <summary>Hosts view models in content controls.</summary>
    public static class View
    {
        /// <summary>A view model whose located, bound view a ContentControl shows as its content.</summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        /// <summary>Gets the hosted view model.</summary>
        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        /// <summary>Sets the hosted view model.</summary>
        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as ContentControl;
            if (host == null || e.OldValue == e.NewValue)
            {
                return;
            }
            var model = e.NewValue;
            if (model == null || model is string || model is UIElement || model.GetType().IsValueType)
            {
                host.Content = model;
                return;
            }
            var view = ViewLocator.LocateForModel(model, host, null);
            ViewModelBinder.Bind(model, view, null);
            host.Content = view;
        }
    }
}
