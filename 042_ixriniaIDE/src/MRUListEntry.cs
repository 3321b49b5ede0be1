using ixrinia.Repository;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	/// <summary>
	/// A wrapper object for MRU IDbItem. Keep track of Pinning
	/// </summary>
	public class MRUListEntry : ObservableObject
	{
		#region Private Members

		private string m_SavedName;

		private bool m_Pinned;
		
		/// <summary>
		/// If the item is changed we want to take a reference to it. However if the item isn't
		/// validated then we should fall back to SavedName when writing the file system.
		/// </summary>
		private IDbItem m_Item;

		#endregion

		#region Public Properties

		public string SavedName
		{
			get { return m_SavedName; }

			set
			{
				// SetProperty raises PropertyChanged, and the list relies on that event from
				// Pinned to reorder itself.
				SetProperty(ref m_SavedName, value);
			}
		}

		public bool Pinned
		{
			get { return m_Pinned; }

			set
            {
                SetProperty(ref m_Pinned, value);
            }
		}
		
		/// <summary>
		/// Get the item or raw saved name
		/// </summary>
		public IDbItem Item
		{
			get { return m_Item; }

			set
            {
                SetProperty(ref m_Item, value);
            }
		}
	
		#endregion

		public bool TogglePinned()
		{
			// Setting the property rather than the field raises the change, so an entry held by a
			// list is moved and saved.
			Pinned = !m_Pinned;
			return m_Pinned;
		}

		/// <summary>
		/// The item's name, or the saved name when there is no item.
		/// </summary>
		public override string ToString()
		{
		    if (m_Item != null)
		        return m_Item.ToString();

		    return m_SavedName;
		}
	}
}
