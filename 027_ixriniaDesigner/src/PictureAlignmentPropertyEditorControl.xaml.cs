/*
 * Code-behind for the picture-alignment editor view; it only loads its XAML, so behaviour comes
 * from markup.
 */
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for PictureAlignmentPropertyEditorControl.xaml
	/// </summary>
	public partial class PictureAlignmentPropertyEditorControl : UserControl
	{
		#region Constructors

		public PictureAlignmentPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
