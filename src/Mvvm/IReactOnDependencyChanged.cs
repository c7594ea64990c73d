/*
 * Implemented by objects that need a callback when a dependency changes.
 */
namespace SelraNia.Mvvm
{
    public interface IReactOnDependencyChanged
    {
        void OnDependencyChanged();
    }
}
