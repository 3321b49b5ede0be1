/*
 * Code-behind for the text-box editor view; the constructor only loads the XAML, so input handling
 * and bindings come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;
using Key=System.Windows.Input.Key;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for TextBoxPropertyEditorControl.xaml
	/// </summary>
	public partial class TextBoxPropertyEditorControl : UserControl
	{
		#region Constructors

		public TextBoxPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
