/*
 * Code-behind for the HTML editor view that only loads its XAML; bindings in the markup supply the
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for HtmlPropertyEditorControl.xaml
	/// </summary>
	public partial class HtmlPropertyEditorControl : UserControl
	{
		#region Constructors

		public HtmlPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
