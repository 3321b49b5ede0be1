/*
 * Code-behind that forwards a click on its Button to subscribers of its own ButtonClicked event,
 * with this control as sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for CustomPropertyEditorControl.xaml
	/// </summary>
	public partial class CustomPropertyEditorControl : UserControl
	{
		#region Constructors

		public CustomPropertyEditorControl()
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

			// Marking it handled keeps the click from bubbling to ancestors.
			e.Handled = true;
		}

		#endregion
	}
}
