/*
 * Code-behind that re-raises a click on its Button as its own ButtonClicked event, with this
 * control as sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for ListPropertyEditorControl.xaml
	/// </summary>
	public partial class ListPropertyEditorControl : UserControl
	{
		#region Constructors

		public ListPropertyEditorControl()
		{
			InitializeComponent();

			Button.Click += OnButtonClick;
		}

		#endregion
		#region Eventhandling

		public event System.EventHandler ButtonClicked;
		void OnButtonClick(object sender, RoutedEventArgs e)
		{
			if (ButtonClicked != null)
				ButtonClicked(this, new System.EventArgs());

			// Handled stops the click from bubbling to parent elements.
			e.Handled = true;
		}

		#endregion
	}
}
