/*
 * Validates a whole object or one named property, both synchronously and as a Task; the
 * contravariant parameter lets one validator serve derived types.
 */
using System.Threading.Tasks;

namespace SelraNia.Mvvm
{
    public interface IObjectValidator<in TParent>
        where TParent : IValidatableObject
    {
        void Validate(TParent instance);

        void ValidateProperty(TParent instance, string propertyName);

        Task ValidateAsync(TParent instance);

        Task ValidatePropertyAsync(TParent instance, string propertyName);
    }
}
