using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// A value as the inspector shows it: the value and its child items (null when it has none).
	/// </summary>
	public interface IInspectorValue : INotifyPropertyChanged
	{
		ObservableCollection<InspectorItemViewModelBase> Children { get; set; }

		object Value { get; }

		void AddChild(InspectorItemViewModelBase child);

		/// <summary>
		/// Drops the children, so they are built again when next read.
		/// </summary>
		void RefreshChildren();
	}
}
