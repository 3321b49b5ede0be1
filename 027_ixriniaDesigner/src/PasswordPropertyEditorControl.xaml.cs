/*
 * Code-behind for the password editor view that only loads its XAML; any behaviour lives in the
 * markup.
 */
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for PasswordPropertyEditorControl.xaml
	/// </summary>
	public partial class PasswordPropertyEditorControl : UserControl
	{
		#region Constructors

		public PasswordPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
