/*
 * Keeps validation errors per property name and exposes them through the indexer and Error.
 * AddErrors, ClearErrors and ClearAllErrors change the table under a lock on the dictionary. Then,
 * outside the lock, they raise IsValid and Error through ObservableObject, so bindings re-read
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SelraNia.Mvvm
{
    /// <summary>
    /// Keeps a list of errors per property and reports them through IDataErrorInfo; IsValid and
    /// Error are raised whenever the errors change.
    /// </summary>
    public class ValidatableObject : ObservableObject, IValidatableObject
    {
        private readonly Dictionary<string, List<object>> _errors = new Dictionary<string, List<object>>();

        public bool IsValid
        {
            get { lock (_errors) return _errors.Count == 0; }
        }

        /// <summary>
        /// All messages, one per line.
        /// </summary>
        public string Error
        {
            get { lock (_errors) return string.Join(Environment.NewLine, _errors.Values.SelectMany(e => e)); }
        }

        public string this[string columnName]
        {
            get
            {
                // A property with no list gives null, meaning no error. A null name is looked up
                // as the empty string, since Dictionary keys cannot be null.
                lock (_errors)
                    return _errors.TryGetValue(columnName ?? string.Empty, out List<object> list) ? string.Join(Environment.NewLine, list) : null;
            }
        }

        public void AddError<TProperty>(Expression<Func<TProperty>> propertyExpression, object error)
        {
            AddErrors(PropertyName(propertyExpression), new[] { error });
        }

        public void AddError(string propertyName, object error)
        {
            AddErrors(propertyName, new[] { error });
        }

        public void AddErrors<TProperty>(Expression<Func<TProperty>> propertyExpression, IEnumerable<object> errors)
        {
            AddErrors(PropertyName(propertyExpression), errors);
        }

        public void AddErrors(string propertyName, IEnumerable<object> errors)
        {
            // The errors are materialised once before locking, so a lazy sequence is not run under
            // the lock. An empty sequence returns here and raises nothing.
            var added = errors.ToList();
            if (added.Count == 0)
                return;
            lock (_errors)
            {
                if (!_errors.TryGetValue(propertyName, out List<object> list))
                    _errors[propertyName] = list = new List<object>();
                list.AddRange(added);
            }
            OnErrorsChanged();
        }

        public void ClearErrors(string propertyName)
        {
            bool removed;
            // Only a real removal raises the change, so clearing a property that has no errors
            // stays silent; ClearAllErrors raises even when the table was already empty.
            lock (_errors)
                removed = _errors.Remove(propertyName);
            if (removed)
                OnErrorsChanged();
        }

        public void ClearAllErrors()
        {
            lock (_errors)
                _errors.Clear();
            OnErrorsChanged();
        }

        private void OnErrorsChanged()
        {
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(Error));
        }

        private static string PropertyName<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // Expects a plain property access such as () => Name; any other expression body fails
            // the cast.
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }
    }
}
