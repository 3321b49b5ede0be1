/*
 * Command contract that adds an awaitable execution taking the command parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace ixrinia.Utilities.UI.MVVM.Async
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }
}
