using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	public partial class RepositoryPairedItemView<TModel>
	{
		/// <summary>
		/// Keys are numbers drawn separately in each store, so the same key may name a shared and
		/// a local item; the shared one is returned first, as GetAll lists it first. Null when
		/// neither store holds the key.
		/// </summary>
		public RepositoryPairedItem<TModel> Get(string key)
		{
			return GetAll().FirstOrDefault(item => item.Key == key);
		}

		/// <summary>
		/// Rekeys the item in its own store; a previous item from the other store means nothing
		/// there, so the item then moves to the front of its store.
		/// </summary>
		public void ChangeKey(RepositoryPairedItem<TModel> item, RepositoryPairedItem<TModel> previousItem)
		{
			var previous = previousItem?.IsLocal == item.IsLocal ? previousItem : null;
			if (item.IsLocal)
				LocalRepositoryView.ChangeKey(item, previous);
			else
				SharedRepositoryView.ChangeKey(item, previous);
		}
	}
}
