using System;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Observables
{
	using JetBrains.Annotations;

	/// <summary>
	/// Provides an observable item which will be set when task returns
	/// </summary>
	/// <typeparam name="TObservableType"></typeparam>
	public class AsyncObservableItem<TObservableType> : ObservableItem<TObservableType> where TObservableType : class
	{
		#region Fields

		private readonly IDispatcher m_Dispatcher;

		#endregion

		#region Constructors

		public AsyncObservableItem(IDispatcher dispatcher)
		{
			m_Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Executes the task on a background thread. When the task returns it updates the value on the configured dispatcher
		/// </summary>
		/// <param name="observableTask"></param>
		public void ExecuteAsync(Func<Task<TObservableType>> observableTask)
		{
			// The dispatcher starts the task; the value is then applied back on the dispatcher.
			m_Dispatcher.RunAsync(() => ProcessTask(observableTask));
		}

		#endregion

		[ItemNotNull]
		protected async Task ProcessTask(Func<Task<TObservableType>> observableTaskFunc)
		{
			try
			{
				// ConfigureAwait(false) means the code after this resumes off the dispatcher, so
				// the assignment has to be marshalled back through Invoke.
				var observableValue = await observableTaskFunc().ConfigureAwait(false);

				m_Dispatcher.Invoke(() => { ObservableValue = observableValue; });
			}
			catch(Exception ex)
			{
				// Failures from the delegate or the task go to the observers rather than to the
				// caller, which never awaits.
				m_Dispatcher.Invoke(() => { OnError(ex); });
			}
		}
	}
}
