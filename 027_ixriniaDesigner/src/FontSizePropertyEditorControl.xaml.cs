/*
 * Code-behind for the font-size editor offering a fixed size list and opening its drop-down on the
 * Down key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for FontSizePropertyEditorControl.xaml
	/// </summary>
	public partial class FontSizePropertyEditorControl : UserControl
	{
		#region Properties

		public int[] FontSizes
		{
			// Each read builds a fresh 17-entry array from 6 to 72, so edits by one reader stay
			// local.
			get { return new int[] { 6, 7, 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 36, 48, 72 }; }
		}

		#endregion
		#region Constructors

		public FontSizePropertyEditorControl()
		{
			InitializeComponent();

			Loaded += OnLoaded;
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
				// If already open, Down reaches the combo box unchanged.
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
