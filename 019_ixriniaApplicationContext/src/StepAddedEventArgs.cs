using System;
using ixrinia.Repository;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Event arguments for adding a new <see cref="TransactionStep"/> to the <see cref="Repository.FileTransaction"/>.
	/// </summary>
	public class StepAddedEventArgs : EventArgs
	{
		/// <summary>
		/// The new <see cref="TransactionStep"/>.
		/// </summary>
		public TransactionStep Step { get; }

		/// <summary>
		/// Create event arguments for the addition of a new <see cref="TransactionStep"/>.
		/// </summary>
		/// <param name="step"></param>
		public StepAddedEventArgs(TransactionStep step)
		{
			// The step is stored as given for handlers of the add event.
			Step = step;
		}
	}
}
