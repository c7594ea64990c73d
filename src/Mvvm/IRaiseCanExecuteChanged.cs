/*
 * A command that can be told to raise CanExecuteChanged on demand.
 */
using System.Windows.Input;

namespace SelraNia.Mvvm
{
    public interface IRaiseCanExecuteChanged : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
