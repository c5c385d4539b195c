using System;
using System.Globalization;
using System.Windows.Data;
using Garsalix.Utils;

namespace Garsalix.Wpf.BehaviorsTriggersAndConverters
{
    /// <summary>
    /// Shows an enum value as the text of its [Description] attribute, for instance
    /// AuthenticationType.NoAuthentication as "No Authentication". One way only.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;
            return enumValue == null ? value : enumValue.DescriptionValueFor();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
