/*
 * Mirrors chosen properties of an INotifyPropertyChanged object as an observable list of
 * PropertyRecord items, one per name, in the order given. A name-to-index map lets change events
 * refresh only the matching record. Dispose detaches the handler from the observed object.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;

namespace SelraNia.Models
{
    public class PropertyCollection<T> : ObservableCollection<PropertyRecord>, IDisposable
        where T : INotifyPropertyChanged
    {
        T _observee;
        INotifyPropertyChanged _notify;

        /// <summary>
        /// Maps each watched name to its record's position; for names [A, B], A maps to 0 and B to
        /// 1.
        /// </summary>
        Dictionary<string, int> _propNameToIndex = new Dictionary<string, int>();

        public PropertyCollection(T observee, List<string> properties)
        {
            _observee = observee;

            int count = 0;
            foreach (var p in properties)
            {
                this.Add(new PropertyRecord(_observee, p));
                // A repeated name makes Dictionary.Add throw after its record was already added.
                _propNameToIndex.Add(p, count);
                ++count;
            }

            _notify = _observee;
            // Subscribing after all records exist keeps events from reaching an index not yet
            // filled.
            _notify.PropertyChanged += OnObserveePropertyChanged;
        }

        void OnObserveePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int propIndex;
            // A null or empty name means every property changed; names that are not in the
            // watched list are ignored.
            if (string.IsNullOrEmpty(e.PropertyName))
                foreach (var pair in _propNameToIndex)
                    this.Items[pair.Value].UpdateValue(sender, pair.Key);
            else if (_propNameToIndex.TryGetValue(e.PropertyName, out propIndex))
                this.Items[propIndex].UpdateValue(sender, e.PropertyName);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the Dispose() path detaches the handler.
            if (!disposing) return;

            if (_notify != null)
                _notify.PropertyChanged -= OnObserveePropertyChanged;
        }

        #endregion
    }
}
