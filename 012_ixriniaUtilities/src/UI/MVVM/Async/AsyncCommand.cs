/*
 * Execute hands off to ExecuteAsync. ExecuteAsync raises CanExecuteChanged before and after
 * awaiting the delegate, so bound controls re-query CanExecute and go disabled for the length of
 * the run. ExecuteAsync itself does not check CanExecute, so code that calls it directly must
 * check first.
 */
using System;
using System.Threading.Tasks;

namespace ixrinia.Utilities.UI.MVVM.Async
{
	/// <summary>
	/// A command that runs an asynchronous operation; it cannot execute again while the operation
	/// runs.
	/// </summary>
	public class AsyncCommand : Command, IAsyncCommand
	{
		private readonly Func<object, Task> m_Execute;
		private readonly Func<object, bool> m_CanExecute;

		public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
		{
			m_Execute = execute ?? throw new ArgumentNullException(nameof(execute));
			m_CanExecute = canExecute;
		}

		public static AsyncCommand Create(Func<object, Task> execute, Func<object, bool> canExecute = null)
		{
			return new AsyncCommand(execute, canExecute);
		}

		public bool IsExecuting { get; private set; }

		public override bool CanExecute(object parameter)
		{
			// IsExecuting is tested first, so the caller's predicate is not consulted at all while
			// a run is in progress.
			return !IsExecuting && (m_CanExecute == null || m_CanExecute(parameter));
		}

		public override async void Execute(object parameter)
		{
			await ExecuteAsync(parameter);
		}

		public async Task ExecuteAsync(object parameter)
		{
			IsExecuting = true;
			RaiseCanExecuteChanged();
			try
			{
				await m_Execute(parameter);
			}
			finally
			{
				// Runs in finally, so a delegate that throws or a faulted task still clears the
				// busy state and re-enables the command.
				IsExecuting = false;
				RaiseCanExecuteChanged();
			}
		}
	}
}
