 /*
  * Code-behind for a Revealer-derived view whose constructor only loads its XAML-defined content.
  */
 using ixrinia.Controls;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// SelectConnectionRevealerView.xaml
	/// </summary>
	public partial class SelectConnectionRevealerView : Revealer
	{
		#region Constructor

		public SelectConnectionRevealerView()
		{
			InitializeComponent();
		}

		#endregion
	}
}
