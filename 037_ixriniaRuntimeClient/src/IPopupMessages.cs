/*
 * Shows an error popup from a title and message, optionally with an image.
 */
namespace ixrinia.RuntimeClient
{
	public interface IPopupMessages
	{
		void ShowPopupError(string title, string message);
		void ShowPopupError(string title, string message, string image);
	}
}
