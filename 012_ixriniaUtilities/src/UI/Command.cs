/*
 * Base for WPF commands whose CanExecuteChanged subscribers are routed to
 * CommandManager.RequerySuggested. The constructor captures the application's dispatcher, or the
 * current thread's when no Application exists, and RaiseCanExecuteChanged asks CommandManager to
 * requery on that dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ixrinia.Utilities.UI
{
	public abstract class Command : ICommand
	{
		private readonly Dispatcher _dispatcher;

		public abstract bool CanExecute(object parameter);

		public abstract void Execute(object parameter);

		protected Command()
		{
			if (Application.Current != null)
			{
				_dispatcher = Application.Current.Dispatcher;
			}
			else
			{
				_dispatcher = Dispatcher.CurrentDispatcher;
			}
		}

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public void RaiseCanExecuteChanged()
		{
			OnCanExecuteChanged();
		}

		protected virtual void OnCanExecuteChanged()
		{

			// From another thread, the method re-enters itself through a blocking Invoke at Send
			// priority.
			if (!_dispatcher.CheckAccess())
			{
				_dispatcher.Invoke(() => OnCanExecuteChanged(), DispatcherPriority.Send);
			}
			else
			{
				CommandManager.InvalidateRequerySuggested();
			}
		}
	}
}
