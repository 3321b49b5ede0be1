using System.Windows.Input;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// Commands of the inspector window besides the clipboard ones.
	/// </summary>
	public static class InspectorCommands
	{
		/// <summary>
		/// Copies the selected item's value (Copy copies its full name).
		/// </summary>
		public static readonly UIRoutedCommand CopyValue = new UIRoutedCommand();
	}
}
