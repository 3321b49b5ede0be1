/*
 * Code-behind that re-raises a click on its Button as its own plain ButtonClicked event.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for ConnectionStringPropertyEditorControl.xaml
	/// </summary>
	public partial class ConnectionStringPropertyEditorControl : UserControl
	{
		#region Constructors

		public ConnectionStringPropertyEditorControl()
		{
			InitializeComponent();

			Button.Click += OnButtonClick;
		}

		#endregion
		#region Eventhandling

		public event System.EventHandler ButtonClicked;
		void OnButtonClick(object sender, RoutedEventArgs e)
		{
			// With no subscribers the click is simply swallowed.
			if (ButtonClicked != null)
				ButtonClicked(this, new System.EventArgs());

			// Handled stops the click bubbling further up the tree.
			e.Handled = true;
		}

		#endregion
	}
}
