using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// Viewmodel class used by the <see cref="OptionButton"/> user control.
	/// </summary>
	public class OptionButtonViewModel : ControlViewModel<IOptionButtonField>
	{
		#region Private fields
		private string m_GroupName;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor, requiring a form viewmodel and a field.
		/// </summary>
		/// <param name="form">Form viewmodel used by this control.</param>
		/// <param name="field">Corresponding field object this viewmodel instance wraps around.</param>
		public OptionButtonViewModel(FormViewModel form, IOptionButtonField field) : base(form, field)
		{ 
            OnChange = new DelegateCommand(p => Field.Change());
            OnClick = new DelegateCommand(p => Field.Click());
            OnDblClick = new DelegateCommand(p => Field.DblClick());
            OnGotFocus = new DelegateCommand(p =>
            {
                // The form's active control is set before the GotFocus event runs, so handlers see
                // this button as active.
                Form.ActiveControl = this;
                TriggerEvent("OnGotFocus", Field.OnGotFocus);
            });
            OnLostFocus = new DelegateCommand(p => Field.LostFocus());
        }
		#endregion

		#region Bindable properties
		/// <summary>
		/// Indicates the background color of the control.
		/// </summary>
		public Brush BackColor
		{
			get
			{
				if (Field.BackStyle == BackStyle.Transparent)
					return Brushes.Transparent;

				LookColor color = Field.BackColor;

				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates whether the control should blink.
		/// </summary>
		public bool Blink
		{
			get { return Field.Blink; }
		}

		/// <summary>
		/// Indicates the border color of the control.
		/// </summary>
		public Color BorderColor
		{
			get
			{
				LookColor color = Field.BorderColor;

				return color?.ToMediaColor() ?? Colors.Black;
			}
		}

		/// <summary>
		/// Indicates the border style of the control.
		/// </summary>
		public BorderStyle BorderStyle
		{
			get { return Field.BorderStyle; }
		}

		/// <summary>
		/// Indicates the border width of the control.
		/// </summary>
		public double BorderWidth
		{
			get { return Field.BorderWidth; }
		}

		/// <summary>
		/// The <see cref="Caption"/> could have double ampersands, which need to be escaped or otherwise it's going to end up showing only one ampersand.
		/// </summary>
		public string Caption
		{
			get
			{
				return ConvertMnemonicAndUnderscore(Field.Caption, Field.UseMnemonic);
			}
		}

		/// <summary>
		/// Indicates whether the control is enabled or not.
		/// </summary>
		public bool Enabled { get { return Field.Enabled; } }

		/// <summary>
		/// Indicates whether the display font should be bold or not, as specified by the designer.
		/// </summary>
		public FontWeight FontBold
		{
			get { return Field.FontBold ? FontWeights.Bold : FontWeights.Normal; }
		}

		/// <summary>
		/// Indicates whether the display font should be italic or not, as specified by the designer.
		/// </summary>
		public FontStyle FontItalic
		{
			get { return Field.FontItalic ? FontStyles.Italic : FontStyles.Normal; }
		}

		/// <summary>
		/// Indicates the font family being used for displaying the text.
		/// </summary>
		public FontFamily FontName
		{
			get { return GetFontFamily(); }
		}

		/// <summary>
		/// Indicates the font size being used for displaying the text.
		/// </summary>
		public double FontSize
		{
			get { return ScaleFontSize(GetFontSize()); }
		}

		/// <summary>
		/// Indicates whether the display font should be underlined or not, as specified by the designer.
		/// </summary>
		public TextDecorationCollection FontUnderline
		{
			get { return Field.FontUnderline ? TextDecorations.Underline : null; }
		}

		/// <summary>
		/// Indicates the foreground color of the control.
		/// </summary>
		public Brush ForeColor
		{
			get
			{
				LookColor color = Field.ForeColor;
				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates the name of the group this option button belongs to.
		/// </summary>
		public string GroupName
		{
			// The group name is read from the field once and cached; later changes to the field's
			// group are not seen, and a null group is re-read each time.
			get { return m_GroupName ?? (m_GroupName = Field.GroupName); }
		}

		/// <summary>
		/// Indicates whether this viewmodel is checked or not.
		/// </summary>
		public bool IsChecked
		{
			get { return Field.IsChecked; }
			set
			{
				// Checking one button can change which button of the group is the tab stop, so
				// every button in the group re-raises TabNavigation, including this one.
				Field.IsChecked = value;
				
				foreach(var button in Form.ControlViewModels.OfType<OptionButtonViewModel>()
					.Where(button => button.GroupName == GroupName))
				{
					button.OnPropertyChanged("TabNavigation");
				}
			}
		}

		/// <summary>
		/// Returns the calculated size to be used for the Material size box.
		/// </summary>
		public double MaterialRadioButtonSize
		{
			get
			{
				// One point larger than the font, converted to pixels, then scaled with the form's
				// vertical scale.
				return ConvertFontPointsToPixels(Field.FontSize + 1) * Form.ScaleY;
			}
		}

		/// <summary>
		/// Command to handle the Change event of a button.
		/// </summary>
		public DelegateCommand OnChange { get; }

		/// <summary>
		/// Command to handle the Click event of a button.
		/// </summary>
		public DelegateCommand OnClick { get; }

		/// <summary>
		/// Command to handle the DblClick event of a button.
		/// </summary>
		public DelegateCommand OnDblClick { get; }

		/// <summary>
		/// Command to handle the GotFocus event of a button.
		/// </summary>
		public DelegateCommand OnGotFocus { get; }

		/// <summary>
		/// Command to handle the LostFocus event of a button.
		/// </summary>
		public DelegateCommand OnLostFocus { get; }

		/// <summary>
		/// Indicates whether the option button has KeyboardNavigation.Continue (CanBeTabbedTo() is true), or KeyboardNavigation.None.
		/// </summary>
		public KeyboardNavigationMode TabNavigation
		{
			get
			{
				return CanBeTabbedTo() ? KeyboardNavigationMode.Continue : KeyboardNavigationMode.None;
			}
		}

		/// <summary>
		/// Indicated whether the user can tab anywhere into the control or not.
		/// </summary>
		public bool TabStop { get { return Field.TabStop; } }

		/// <summary>
		/// Indicates whether the control should take the input focus on click.
		/// </summary>
		public bool TakeFocusOnClick
		{
			get { return Field.TakeFocusOnClick; }
		}

		/// <summary>
		/// Indicates the text style to be used with this control.
		/// </summary>
		public TextStyle TextStyle
		{
			get { return Field.TextStyle; }
		}

		/// <summary>
		/// Indicates the text to be displayed as infotip while the mouse is hovered over this control.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return string.IsNullOrEmpty(Field.ToolTipText) ? null : Field.ToolTipText;
			}
		}

		/// <summary>
		/// Indicates the text to be displayed as infotip while the mouse is hovered over this control.
		/// </summary>
		public string ToolTipHelpText
		{
			get
			{
				return ToolTipText ?? string.Empty;
			}
		}

		/// <summary>
		/// Indicates the value fo the currently selected field.
		/// </summary>
		public bool Value
		{
			get
			{
				// Any non-zero integer counts as checked; text that does not parse as an integer,
				// including null or empty, counts as unchecked.
				return int.TryParse(Field.Value, out int value) && value != 0;
			}
			set
			{
				// Written back as "1" or "0", so other non-zero values are normalised on write.
				Field.Value = value ? "1" : "0";
			}
		}
		#endregion

		#region Event handling methods
		/// <summary>
		/// Scales the control such that it becomes appropriate in size for the window being displayed.
		/// </summary>
		public override void ScaleControl()
		{
			base.ScaleControl();
			OnPropertyChanged("FontSize");
			OnPropertyChanged("MaterialRadioButtonSize");
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Indiciates whether this control should handle TAB navigation or not.
		/// </summary>
		/// <returns>True if this control should be tabbed to. False otherwise.</returns>
		private bool CanBeTabbedTo()
		{
			// Only one button per group is a tab stop: the checked one, or if none is checked, the
			// first in the form's control order.
			if (IsChecked)
				return true;

			// The group is compared by name; buttons with a null group name all match each other.
			var buttons = Form.ControlViewModels.OfType<OptionButtonViewModel>()
				.Where(button => button.GroupName == GroupName)
				.ToArray();

			if (buttons.Any(button => button.IsChecked))
				return false;

			if (buttons.FirstOrDefault() == this)
				return true;

			return false;
		}
		#endregion
	}
}
