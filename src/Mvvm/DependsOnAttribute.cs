using System;

namespace SelraNia.Mvvm
{
    /// <summary>
    /// The marked property is raised whenever the named property is raised; "*" on a property
    /// refreshes every property when it changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
