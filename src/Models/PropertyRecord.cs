/*
 * Captures one property of any object as a pair of display strings. The property is found by
 * reflection on the object's runtime type, and its DisplayNameAttribute replaces the raw name when
 * present.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using SelraNia.Mvvm;

namespace SelraNia.Models
{
    public class PropertyRecord : ObservableObject
    {
        private string _displayName;
        private string _value;

        public PropertyRecord(object obj, string propName)
        {
            DisplayName = propName;
            Value = String.Empty;

            // Throws if the type of obj has no public property with that name, and obj must not be
            // null.
            PropertyInfo prop = obj.GetType().GetProperty(propName);

            if (prop == null)
            {
                throw new Exception(string.Format("{0}: Property \"{1}\" not found in object \"{2}\"", GetType().Name, propName, obj.GetType().Name));
            }

            var displayNameAttr = (DisplayNameAttribute)prop.GetCustomAttribute(typeof(DisplayNameAttribute));

            if (displayNameAttr != null)
            {
                DisplayName = displayNameAttr.DisplayName;
            }

            UpdateValue(obj, propName);
        }

        public string DisplayName {
            get { return _displayName; }
            private set { Set(ref _displayName, value); }
        }
        public string Value
        {
            get { return _value; }
            private set { Set(ref _value, value); }
        }

        /// <summary>
        /// The record keeps only the string from the last call, so a later change on obj appears
        /// only after this runs again. propName must name a public property here as well, because
        /// this method has no not-found check.
        /// </summary>
        public void UpdateValue(object obj, string propName)
        {
            object propValue = obj.GetType().GetProperty(propName).GetValue(obj, null);

            // A null value shows as empty text.
            if (propValue != null)
            {
                Value = propValue.ToString();
            }
            else
            {
                Value = String.Empty;
            }
        }
    }
}
