/*
 * Code-behind for the properties panel. It takes keyboard focus on creation and clears IsOpen on a
 * display properties view model once keyboard focus leaves the panel.
 */
using System.Windows;

using ixrinia.Controls;

namespace ixrinia.RuntimeClient
{
	public partial class PropertiesView : Revealer
	{
		public PropertiesView()
		{
			InitializeComponent();

			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;

			Focus();
		}

		void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(bool)e.NewValue)
			{
				if (DataContext is DisplayPropertiesViewModel view)
				{
					view.IsOpen = false;
				}
			}
		}
	}
}
