/*
 * Popup that can be opened or closed and takes messages, either added or replacing the current
 * content.
 */
using ixrinia.Controls;
using System.Windows.Threading;

namespace ixrinia.RuntimeClient
{
	public interface IMessagePopup
	{
		bool IsOpen { get; set; }
		MessageViewModel Add(string title, string image, object content);
		MessageViewModel Replace(string title, string image, object content);
	}
}
