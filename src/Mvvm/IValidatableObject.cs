using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SelraNia.Mvvm
{
    /// <summary>
    /// Adds error bookkeeping to IDataErrorInfo. Errors are added per property, named either by
    /// string or by a lambda such as () =&gt; Name. They can be cleared for one property or for
    /// all, and IsValid reports the outcome.
    /// </summary>
    public interface IValidatableObject : IDataErrorInfo
    {
        bool IsValid { get; }

        void AddError<TProperty>(Expression<System.Func<TProperty>> propertyExpression, object error);

        void AddError(string propertyName, object error);

        void AddErrors<TProperty>(Expression<System.Func<TProperty>> propertyExpression, IEnumerable<object> errors);

        void AddErrors(string propertyName, IEnumerable<object> errors);

        void ClearErrors(string propertyName);

        void ClearAllErrors();
    }
}
