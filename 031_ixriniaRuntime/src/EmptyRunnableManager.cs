using System.Collections.Generic;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
	/// <summary>
	/// A default implementation of the IRunnableManager interface that
	/// always returns empty results
	/// </summary>
	public class EmptyRunnableManager : IRunnableManager
	{
		/// <summary>
		/// Single shared instance; the constructor is private.
		/// </summary>
		public static readonly EmptyRunnableManager Instance = new EmptyRunnableManager();

		private EmptyRunnableManager()
		{
			
		}

		/// <summary>
		/// A new empty list on each call, so changes by a caller reach nothing shared.
		/// </summary>
		public IEnumerable<IRunnable> Runnables => new List<IRunnable>();

		public IRunnable Find(string name)
		{
			return null;
		}
	}
}
