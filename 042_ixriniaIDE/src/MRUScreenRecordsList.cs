/*
 * Remembers recently opened record editor forms and matches saved entries to screen records by
 * exact name.
 */
using System;
using ixrinia.Repository;
using ixrinia.Utilities.Platform;

namespace ixrinia.IDE
{
	/// <summary>
	/// Store recently used RecordEditor Forms
	/// </summary>
	public class MRUScreenRecordsList : MRUDbCollectionList<ScreenRecord>
	{
		protected override Func<ScreenRecord, string, bool> FindByNameDelegate
		{
			get { return (screenRecord, name) => screenRecord.Name == name; }
		}

		/// <summary>
		/// Stored under the RecentForms element, with at most 20 entries.
		/// </summary>
		public MRUScreenRecordsList(ScreenRecordCollection collection, IUserContext userContext)
            : base(collection, userContext, @"RecentForms", 20)
		{
		}
	}
}
