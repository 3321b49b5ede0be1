/*
 * Declares a message box service whose Show overloads each add one argument (buttons, then image,
 * then default button) and return the user's MessageBoxResult.
 */
using System.Windows;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Shows message boxes over the active window of OwnerWindow.
	/// </summary>
	public interface IMessageBoxService
	{
		Window OwnerWindow { get; set; }

		MessageBoxResult Show(string message, string caption);

		MessageBoxResult Show(string message, string caption, MessageBoxButton buttons);

		MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image);

		/// <summary>
		/// The fullest overload; each shorter one takes the same leading arguments in this order.
		/// </summary>
		MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultButton);
	}
}
