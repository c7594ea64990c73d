using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SelraNia.Mvvm
{
    /// <summary>
    /// Raises PropertyChanged for a property and, through <see cref="DependsOnAttribute"/>, for the
    /// properties that depend on it. A property marked DependsOn("*") refreshes every property.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public delegate void PropertyChangedCallback<T>(T oldValue, T newValue);

        private static readonly ConcurrentDictionary<Type, Dictionary<string, List<string>>> _dependents =
            new ConcurrentDictionary<Type, Dictionary<string, List<string>>>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            Set(ref field, value, null, propertyName);
        }

        /// <summary>
        /// Stores the value and raises the change; onChanged runs only when the value changed.
        /// </summary>
        protected void Set<T>(ref T field, T value, PropertyChangedCallback<T> onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            T oldValue = field;
            field = value;
            onChanged?.Invoke(oldValue, value);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Assigns the named property through its own setter.
        /// </summary>
        protected void Set<T>(Expression<Func<T>> property, T value)
        {
            var member = (PropertyInfo)((MemberExpression)property.Body).Member;
            member.SetValue(this, value, null);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName, new HashSet<string>());
        }

        private void RaisePropertyChanged(string propertyName, HashSet<string> raised)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (string.IsNullOrEmpty(propertyName) || !raised.Add(propertyName))
                return;
            if (Dependents.TryGetValue(propertyName, out List<string> dependents))
                foreach (string dependent in dependents)
                    RaisePropertyChanged(dependent, raised);
        }

        /// <summary>
        /// Maps each property name to the properties that depend on it; "*" makes the property
        /// refresh all ("" raised).
        /// </summary>
        private Dictionary<string, List<string>> Dependents => _dependents.GetOrAdd(GetType(), type =>
        {
            var map = new Dictionary<string, List<string>>();
            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (DependsOnAttribute attr in prop.GetCustomAttributes(typeof(DependsOnAttribute), true))
                {
                    string source = attr.PropertyName == "*" ? prop.Name : attr.PropertyName;
                    string target = attr.PropertyName == "*" ? string.Empty : prop.Name;
                    if (!map.TryGetValue(source, out List<string> list))
                        map[source] = list = new List<string>();
                    if (!list.Contains(target))
                        list.Add(target);
                }
            return map;
        });
    }
}
