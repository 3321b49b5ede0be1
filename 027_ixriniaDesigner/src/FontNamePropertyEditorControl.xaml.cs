/*
 * Code-behind for the font-name editor that opens its combo box drop-down on the Down key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for FontNamePropertyEditorControl.xaml
	/// </summary>
	public partial class FontNamePropertyEditorControl : UserControl
	{
		#region Constructors

		public FontNamePropertyEditorControl()
		{
			InitializeComponent();

			Loaded += OnLoaded;
			// The tunnelling preview event sees Down before the focused child does.
			PreviewKeyDown += OnPreviewKeyDown;
		}

		#endregion
		#region Eventhandling

		void OnLoaded(object sender, RoutedEventArgs e)
		{
		}

		void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Down)
			{
				// When already open, Down goes on to the combo box itself.
				if (!ComboBox.IsDropDownOpen)
				{
					ComboBox.IsDropDownOpen = true;
					e.Handled = true;
				}
			}
		}

		#endregion
	}
}
