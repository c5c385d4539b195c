// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Binds a view to its view model: DataContext, the screen's view and OnViewLoaded, and the
    /// name conventions for the view's named elements.
    /// </summary>
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedProperty = DependencyProperty.RegisterAttached(
            "ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        /// <summary>
        /// Sets the view's DataContext, attaches it to a Screen (OnViewLoaded follows its next
        /// Loaded) and applies the conventions once per view.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element == null)
            {
                return;
            }
            element.DataContext = viewModel;
            var screen = viewModel as Screen;
            if (screen != null)
            {
                // The context argument of Bind is ignored here, unlike Caliburn.Micro, which
                // passes it on when attaching the view so that a view model can hold a separate
                // view per context.
                screen.AttachView(element);
                if (element.IsLoaded)
                {
                    screen.ViewLoaded(element);
                }
                else
                {
                    RoutedEventHandler loaded = null;
                    loaded = (sender, e) =>
                    {
                        element.Loaded -= loaded;
                        screen.ViewLoaded(element);
                    };
                    element.Loaded += loaded;
                }
            }
            if ((bool) element.GetValue(ConventionsAppliedProperty))
            {
                return;
            }
            element.SetValue(ConventionsAppliedProperty, true);
            foreach (var named in NamedElements(element))
            {
                ApplyConventions(named, viewModel.GetType(), element);
            }
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == name);
        }

        private static List<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var found = new List<FrameworkElement>();
            var pending = new Queue<DependencyObject>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                var element = current as FrameworkElement;
                if (current != root && element != null && !string.IsNullOrEmpty(element.Name))
                {
                    found.Add(element);
                }
                if (current == root || !(current is UserControl || current is Window))
                {
                    foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                    {
                        pending.Enqueue(child);
                    }
                }
            }
            return found;
        }

        private static void ApplyConventions(FrameworkElement element, Type modelType, FrameworkElement root)
        {
            var name = element.Name.Trim('_');
            if (element is ButtonBase && FindMethod(modelType, name) != null)
            {
                element.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
                {
                    if (e.Source == element)
                    {
                        Invoke(root.DataContext, name, element.DataContext);
                    }
                }));
                if (FindProperty(modelType, "Can" + name) != null)
                {
                    SetBinding(element, UIElement.IsEnabledProperty, "Can" + name, false);
                }
                return;
            }
            var property = FindProperty(modelType, name);
            if (property == null)
            {
                return;
            }
            var host = element as ContentControl;
            var target = element is TextBox ? TextBox.TextProperty
                : element is ToggleButton ? ToggleButton.IsCheckedProperty
                : element is ItemsControl && ((ItemsControl) element).Items.Count == 0 ? ItemsControl.ItemsSourceProperty
                : element is TextBlock ? TextBlock.TextProperty
                : element is Label ? ContentControl.ContentProperty
                : host != null && !(host is ButtonBase) && !HasValue(host, ContentControl.ContentProperty)
                    ? (host.ContentTemplate == null ? View.ModelProperty : ContentControl.ContentProperty) : null;
            if (target == null)
            {
                return;
            }
            // Only TextBox and ToggleButton get two-way bindings in this stub, unlike
            // Caliburn.Micro, whose conventions bind two-way whenever the property has a public
            // setter, whatever the element.
            SetBinding(element, target, name, property.CanWrite && (element is TextBox || element is ToggleButton));
            if (element is Selector)
            {
                var singular = name.EndsWith("ies", StringComparison.Ordinal) ? name.Substring(0, name.Length - 3) + "y" : name.TrimEnd('s');
                var selection = new[] { "Active", "Selected", "Current" }.Select(x => FindProperty(modelType, x + singular)).FirstOrDefault(x => x != null);
                if (selection != null)
                {
                    SetBinding(element, Selector.SelectedItemProperty, selection.Name, selection.CanWrite);
                }
            }
        }

        private static bool HasValue(DependencyObject element, DependencyProperty property)
        {
            return element.ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty property, string path, bool twoWay)
        {
            if (HasValue(element, property))
            {
                return;
            }
            var binding = new Binding(path) { Mode = twoWay ? BindingMode.TwoWay : BindingMode.OneWay };
            if (property == TextBox.TextProperty && twoWay)
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            element.SetBinding(property, binding);
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == name && !x.IsSpecialName && x.GetParameters().Length <= 1);
        }

        private static void Invoke(object target, string name, object parameter)
        {
            var method = target == null ? null : FindMethod(target.GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? new object[0] : new[] { parameter });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
