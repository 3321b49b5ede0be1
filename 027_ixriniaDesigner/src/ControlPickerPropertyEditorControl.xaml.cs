/*
 * Code-behind for the control-picker editor view that only loads its XAML; behaviour lives in the
 * markup and bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for ControlPickerPropertyEditorControl.xaml
	/// </summary>
	public partial class ControlPickerPropertyEditorControl : UserControl
	{
		#region Constructors

		public ControlPickerPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
