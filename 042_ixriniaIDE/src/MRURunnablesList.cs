/*
 * Remembers recently used runnables and matches saved entries to runnables by exact name.
 */
using System;
using ixrinia.Repository;
using ixrinia.Utilities.Platform;

namespace ixrinia.IDE
{
	/// <summary>
	/// Store recently used runnables
	/// </summary>
	public class MRURunnablesList : MRUDbCollectionList<IDbRunnable>
	{
		protected override Func<IDbRunnable, string, bool> FindByNameDelegate
		{
			get { return (runnable, name) => runnable.Name == name; }
		}

		/// <summary>
		/// Stored under the RecentRunnables element, with at most 20 entries.
		/// </summary>
		public MRURunnablesList(RunnableManager collection, IUserContext userContext) 
            : base(collection, userContext, @"RecentRunnables", 20)
        {
		}
	}
}
