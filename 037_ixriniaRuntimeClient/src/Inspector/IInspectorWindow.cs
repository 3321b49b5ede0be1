using System.Collections.ObjectModel;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// Called once a burst of collection changes has settled, to rebuild a value's children.
	/// </summary>
	public delegate void InspectorValueCollectionUpdateCallback();

	/// <summary>
	/// What the inspector's items need from the inspector window: the shared value cache, the
	/// changed and Auto item lists, the selection of the All tab and delayed collection updates.
	/// </summary>
	public interface IInspectorWindow
	{
		ReadOnlyObservableCollection<InspectorNode> AllItems { get; }

		InspectorNode SelectedAllItem { get; set; }

		/// <summary>
		/// The children view model of a value; one per value while it is shown, released with
		/// <see cref="ReleaseInspectorValue"/>.
		/// </summary>
		IInspectorValue CreateInspectorValue(object value);

		void ReleaseInspectorValue(IInspectorValue inspectorValue);

		/// <summary>
		/// Marks the item changed (shown highlighted) and lists it in the Auto tab.
		/// </summary>
		void AddChangedItem(InspectorItemViewModelBase item);

		void AddAutoItem(InspectorItemViewModelBase item);

		void RemoveAutoItem(InspectorItemViewModelBase item);

		/// <summary>
		/// Ages the Auto items; those not changed for a while leave the tab.
		/// </summary>
		void UpdateAutoItems();

		void RegisterDelayedUpdateCallback(InspectorValueCollectionUpdateCallback updateCallback);
	}
}
