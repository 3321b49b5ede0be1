using System.Windows;

namespace ixrinia.Utilities
{
	/// <summary>
	/// A view that ViewInitializationService builds for a view model: it gets the view model as
	/// its DataContext and can be shown.
	/// </summary>
	public interface IView
	{
		object DataContext { get; set; }

		event RoutedEventHandler Loaded;

		object FindName(string name);

		void Show();
	}
}
