// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    /// <summary>Base of the bindable models: raises PropertyChanged on the UI thread.</summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>Raised when a property's value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for the named property, on the UI thread.</summary>
        public virtual void NotifyOfPropertyChange(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
            }
        }

        /// <summary>Raises PropertyChanged for every property, so bindings read them all again.</summary>
        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>Raises PropertyChanged for the property the expression reads, e.g. <c>() => Name</c>.</summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            NotifyOfPropertyChange(((MemberExpression) body).Member.Name);
        }

        /// <summary>Raises PropertyChanged on the calling thread.</summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
