// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>Service locator; the App's container sets the delegates at startup.</summary>
    public static class IoC
    {
        /// <summary>Gets an instance by type and key.</summary>
        public static Func<Type, string, object> GetInstance = (service, key) => { throw new InvalidOperationException("IoC is not initialized."); };

        /// <summary>Gets every instance of a type.</summary>
        public static Func<Type, IEnumerable<object>> GetAllInstances = service => { throw new InvalidOperationException("IoC is not initialized."); };

        /// <summary>Injects the properties of an existing instance.</summary>
        public static Action<object> BuildUp = instance => { throw new InvalidOperationException("IoC is not initialized."); };

        /// <summary>Gets an instance of T.</summary>
        public static T Get<T>(string key = null)
        {
            return (T) GetInstance(typeof(T), key);
        }

        /// <summary>Gets every instance of T.</summary>
        public static IEnumerable<T> GetAll<T>()
        {
            return GetAllInstances(typeof(T)).Cast<T>();
        }
    }
}
