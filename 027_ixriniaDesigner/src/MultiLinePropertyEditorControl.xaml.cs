using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for MultiLinePropertyEditorControl.xaml
	/// </summary>
	public partial class MultiLinePropertyEditorControl : UserControl
	{
		#region Constructors

		static MultiLinePropertyEditorControl()
		{
			// A class handler sees LostMouseCapture on every instance, including when capture
			// moves to an element inside the popup.
			EventManager.RegisterClassHandler(typeof(MultiLinePropertyEditorControl), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
		}

		public MultiLinePropertyEditorControl()
		{
			InitializeComponent();

			ToggleButton.Click += OnToggleButtonClick;
			MultiTextBox.LostKeyboardFocus += OnMultiLineTextBoxLostKeyboardFocus;
			Popup.Closed += OnPopupClosed;
		}

		#endregion
		#region Eventhandling

		/// <summary>
		/// Opening the popup focuses the text box and captures the mouse for the whole subtree, so
		/// a click outside ends the capture and closes the popup.
		/// </summary>
		void OnToggleButtonClick(object sender, RoutedEventArgs e)
		{
			if (ToggleButton.IsChecked.GetValueOrDefault())
			{
				Popup.IsOpen = true;
				Keyboard.Focus(MultiTextBox);
				Mouse.Capture(this, CaptureMode.SubTree);
			}
			else
				Popup.IsOpen = false;

			e.Handled = true;
		}

		/// <summary>
		/// Leaving the text box closes the popup, so keyboard focus and the popup stay together.
		/// </summary>
		void OnMultiLineTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			Popup.IsOpen = false;
		}

		/// <summary>
		/// Resets the toggle however the popup closed; capture is released only if this control
		/// still holds it.
		/// </summary>
		void OnPopupClosed(object sender, System.EventArgs e)
		{
			ToggleButton.IsChecked = false;

			if (Equals(Mouse.Captured, this))
				Mouse.Capture(null);
		}

		/// <summary>
		/// Capture moving to this control or to an element inside the text box, such as its
		/// scrollbar, keeps the popup open; an element inside the text box releasing capture
		/// restores the subtree capture; anything else, or no capture at all, closes it.
		/// </summary>
		static void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			var popup = (MultiLinePropertyEditorControl)sender;
			if (!Equals(Mouse.Captured, popup))
			{
				var source = e.OriginalSource as DependencyObject;
				if (Mouse.Captured == null && popup.Popup.IsOpen && source != null && popup.MultiTextBox.IsAncestorOf(source))
				{
					Mouse.Capture(popup, CaptureMode.SubTree);
					e.Handled = true;
				}
				else if (Mouse.Captured == null || !popup.MultiTextBox.IsAncestorOf((DependencyObject)Mouse.Captured))
				{
					popup.Popup.IsOpen = false;
				}
			}
		}

		#endregion
	}
}
