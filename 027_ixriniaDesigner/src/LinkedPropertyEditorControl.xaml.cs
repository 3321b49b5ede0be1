/*
 * Code-behind for the linked-property editor view; it only loads its XAML, leaving behaviour to
 * the markup.
 */
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for LinkedPropertyEditorControl.xaml
	/// </summary>
	public partial class LinkedPropertyEditorControl : UserControl
	{
		#region Constructors

		public LinkedPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
