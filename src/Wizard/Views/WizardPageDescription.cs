using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Shows the description of a wizard option: an element whose Tag holds a resource key passes
    /// that key to the page's SetDescriptionResource when it gets the focus or the mouse enters it.
    /// </summary>
    internal static class WizardPageDescription
    {
        /// <summary>
        /// Calls setDescription with the Tag key of the element that gets the focus or comes under
        /// the mouse, anywhere inside the page.
        /// </summary>
        public static void Attach(FrameworkElement page, Action<string> setDescription)
        {
            string lastKey = null;
            page.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler((sender, args) =>
            {
                lastKey = FindKey(args.OriginalSource as DependencyObject, page);
                if (lastKey != null)
                {
                    setDescription(lastKey);
                }
            }));
            page.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler((sender, args) =>
            {
                // Only entering another tagged element changes the description, not every move.
                var key = FindKey(args.OriginalSource as DependencyObject, page);
                if (key != lastKey)
                {
                    lastKey = key;
                    if (key != null)
                    {
                        setDescription(key);
                    }
                }
            }));
        }

        private static string FindKey(DependencyObject element, FrameworkElement page)
        {
            while (element != null && element != page)
            {
                var key = (element as FrameworkElement)?.Tag as string;
                if (!string.IsNullOrEmpty(key))
                {
                    return key;
                }
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
