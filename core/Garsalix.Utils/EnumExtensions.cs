using System;
using System.ComponentModel;
using System.Reflection;

namespace Garsalix.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] of the value. When several names share the value, the one that
        /// carries a description gives it; a value without one gives its name.
        /// </summary>
        public static string DescriptionValueFor(this Enum value)
        {
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var description = field.GetCustomAttribute<DescriptionAttribute>();
                if (description != null && value.Equals(field.GetValue(null)))
                {
                    return description.Description;
                }
            }
            return value.ToString();
        }
    }
}
