/*
 * A list view item is itself a sub-item with Text and Tag, and also a non-generic IList. Its typed
 * indexer returns IListViewSubItem and hides IList's object indexer.
 */
using System;
using System.Collections;
using System.ComponentModel;

using ixrinia.Utilities;

namespace ixrinia.Fields
{
	public interface IListViewItem : IList, IListViewSubItem, INotifyPropertyChanged
	{	
		LookColor BackColor { get; set; }
		Boolean Checked { get; set; }
		Boolean Enabled { get; set; }
		LookColor ForeColor { get; set; }
		Int32 Icon { get; set; }
		String Key { get; set; }
		Boolean Selected { get; set; }
		Int32 SmallIcon { get; set; }
		IListViewSubItem this[Int32 index] { get; }

	}
}
