using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Players.Shared.ViewModels
{
    /// <summary>
    /// Keeps each property's value under the property's name, so a property is a Get and a Set.
    /// </summary>
    public class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected T Get<T>(T defaultValue = default, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                return _values.TryGetValue(propertyName, out var value) ? (T)value : defaultValue;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value changes.
        /// </summary>
        protected void Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                var old = _values.TryGetValue(propertyName, out var stored) ? (T)stored : default;
                if (EqualityComparer<T>.Default.Equals(old, value))
                    return;
                _values[propertyName] = value;
            }

            RaisePropertyChanged(propertyName);
        }
    }
}
