/*
 * Code-behind that lets the Up and Down keys in its text box step the spin button's value.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Fields.Interfaces;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for SpinButtonPropertyEditorControl.xaml
	/// </summary>
	public partial class SpinButtonPropertyEditorControl : UserControl
	{
		#region Constructors

		public SpinButtonPropertyEditorControl()
		{
			InitializeComponent();
			TextBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
		}

		#endregion
		#region Eventhandling

		void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					SpinButton.IncrementValue();
					// Handled stops the key from reaching the text box afterwards.
					e.Handled = true;
					break;
				case Key.Down:
					SpinButton.DecrementValue();
					e.Handled = true;
					break;
				default:
					// Other keys are passed to the base OnPreviewKeyDown of this control and stay
					// unhandled.
					base.OnPreviewKeyDown(e);
					break;
			}
		}

		#endregion
	}
}
