using System.Windows.Input;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// A RoutedUICommand made with an optional display text and key gesture.
	/// </summary>
	public class UIRoutedCommand : RoutedUICommand
	{
		public UIRoutedCommand()
		{
		}

		public UIRoutedCommand(string text)
		{
			Text = text;
		}

		public UIRoutedCommand(KeyGesture gesture) : this(null, gesture)
		{
		}

		public UIRoutedCommand(string text, KeyGesture gesture)
		{
			if (text != null)
				Text = text;
			if (gesture != null)
				InputGestures.Add(gesture);
		}
	}
}
