using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// Raises change notices for the crawler's figures, named by a property expression.
    /// </summary>
    public abstract class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange<T>(Expression<Func<T>> property)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
            }
        }
    }
}
