using System.Windows.Controls;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// The row of an inspector tree item: its cells (name, value, type) side by side. The window
	/// finds the row of the selected item through this type to edit its value in place.
	/// </summary>
	public class TreeGridViewRowPresenter : Grid
	{
	}
}
