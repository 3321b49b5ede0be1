using System.ComponentModel;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// Viewmodel class for controls of type <see cref="UserControls.NumericCombo"/>.
	/// </summary>
	public class NumericComboViewModel : ControlViewModel<INumericComboField>
	{
		#region Private fields
		private bool m_IsFocused;
        #endregion

		#region Constructors
		/// <summary>
		/// Constructor, requiring a form viewmodel and a field.
		/// </summary>
		/// <param name="form">Form viewmodel used by this control.</param>
		/// <param name="field">Corresponding field object this viewmodel instance wraps around.</param>
		public NumericComboViewModel(FormViewModel form, INumericComboField field) : base(form, field)
		{
			// Change and Click go straight to the field, while the others pass through
			// TriggerEvent with the field's handler.
			OnChange    = new DelegateCommand(p => Field.Change());
			OnClick     = new DelegateCommand(p => Field.Click());
			OnDblClick  = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnDropDown  = new DelegateCommand(p => TriggerEvent("OnDropDown", Field.OnDropDown ));
			OnGotFocus  = new DelegateCommand(p => TriggerEvent("OnGotFocus", Field.OnGotFocus));
			OnLostFocus = new DelegateCommand(p => TriggerEvent("OnLostFocus", Field.OnLostFocus));

			// The formatted text is computed once up front so the unfocused display is correct
			// before any edit.
			SetFormattedText(field.NumericFormat, field.Text);
		}
		#endregion

		#region Bindable properties
		/// <summary>
		/// Indicates the alignment of the text within the control.
		/// </summary>
		public TextAlignment Alignment
		{
			get
			{
				return Field.Alignment == SimpleAlignment.Right ? TextAlignment.Right : TextAlignment.Left;
			}
		}

		/// <summary>
		/// Indicates the background color of the control.
		/// </summary>
		public Brush BackColor
		{
			get
			{
				LookColor color = Field.BackColor;

				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates the back color for the calculator portion of the control.
		/// </summary>
		public Brush CalculatorBackColor
		{
			get
			{
				LookColor color = Field.CalculatorBackColor;

				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates the ccsid of the underlying file for this control.
		/// </summary>
		public int CCSID { get { return Field.CCSID; } }

		/// <summary>
		/// Indicates whether the field is capable of holding DBCS data or not.
		/// </summary>
		public DbcsType DbcsType { get { return Field.DBCSType; } }

		/// <summary>
		/// Indicates the numeric symbol used for storing the decimal point.
		/// </summary>
		public string DecimalSymbol
		{
			get
			{
				// An empty field symbol falls back to the current culture's decimal separator.
				return string.IsNullOrEmpty(Field.DecimalSymbol) ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : Field.DecimalSymbol;
			}
		}

		/// <summary>
		/// Indicates the numeric symbol used for storing the digit grouping character.
		/// </summary>
		public string DigitGroupingSymbol
		{
			get
			{
				return string.IsNullOrEmpty(Field.DigitGroupingSymbol) ? CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator : Field.DigitGroupingSymbol;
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
		/// Indicates the inner (right) padding used to display the calculator if the form has scaling applied. For material, the height of the calculator is to be tweaked too.
		/// </summary>
		public Thickness InnerPadding
		{
			get
			{
				double x = Form.ScaleX;
				// Material skins use half the vertical padding of other skins: with ScaleY 1.5
				// this gives 1.5 instead of 3.
				double y = (SkinHelper.IsMaterial ? 1 : 2) * Form.ScaleY;

				return new Thickness(x, y, 0, y);
			}
		}

		/// <summary>
		/// Indications whether the control has the input focus or not.
		/// </summary>
		public bool IsFocused
		{
			get { return m_IsFocused; }
			set
			{
				if (value == m_IsFocused)
					return;

				m_IsFocused = value;

				// Text switches between formatted and raw form on focus, so it is re-raised only
				// when a numeric format exists.
				if (!string.IsNullOrEmpty(Field.NumericFormat))
					OnPropertyChanged("Text");
			}
		}

		/// <summary>
		/// Brush used for displaying a material <see cref="TextBox"/> in a form that has the <see cref="Form.MaterialStyle"/> set.
		/// </summary>
		public Brush MaterialOnBrush
		{
			get
			{
				return Material.CreateBrush(Field.ForeColor, Material.OnBackgroundColor);
			}
		}

		/// <summary>
		/// Brush used for displaying a material <see cref="TextBox"/> in a form that has the <see cref="Form.MaterialStyle"/> set.
		/// </summary>
		public Brush MaterialBrush
		{
			get
			{
				return Material.CreateBrush(Field.BackColor, Material.BackgroundColor);
			}
		}

		/// <summary>
		/// Brush used for displaying a material <see cref="TextBox"/> in a form that has the <see cref="Form.MaterialStyle"/> set.
		/// </summary>
		public Brush MaterialHoverBrush
		{
			get
			{
				// Hover and focus brushes darken the base back colour by 0.05 and 0.1
				// respectively, so focus is always the darker one.
				return Material.CreateBrush(Field.BackColor, Material.BackgroundColor, -0.05);
			}
		}

		/// <summary>
		/// Brush used for displaying a material <see cref="TextBox"/> in a form that has the <see cref="Form.MaterialStyle"/> set.
		/// </summary>
		public Brush MaterialFocusedBrush
		{
			get
			{
				return Material.CreateBrush(Field.BackColor, Material.BackgroundColor, -0.1);
			}
		}

		/// <summary>
		/// Brush used for displaying a material <see cref="TextBox"/> in a form that has the <see cref="Form.MaterialStyle"/> set.
		/// </summary>
		public Brush MaterialButtonBrush
		{
			get
			{
				// The button brush uses the fore colour only when property 105 has an explicit
				// value; otherwise the border colour default applies.
				return Field != null && Field.HasPropertyValue((ushort)FieldPropertyCodes.FORECLR) 
					? Material.CreateBrush(Field.ForeColor, Material.BorderColor)
					: Material.CreateBrush(null, Material.BorderColor);
			}
		}

		/// <summary>
		/// Indicates the maximum text length of this control.
		/// </summary>
		public int MaxLength
		{
			get { return Field.MaxLength; }
		}

		/// <summary>
		/// Indicates the picture format string for this control, if set.
		/// </summary>
		public string NumericFormat
		{
			get { return Field.NumericFormat; }
		}

		/// <summary>
		/// Command to handle the Change event of the control.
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
		/// Command to handle the DropDown event of a inputbox.
		/// </summary>
		public DelegateCommand OnDropDown { get; }

		/// <summary>
		/// Command to handle the GotFocus event of a button.
		/// </summary>
		public DelegateCommand OnGotFocus { get; }

		/// <summary>
		/// Command to handle the LostFocus event of a button.
		/// </summary>
		public DelegateCommand OnLostFocus { get; }

		/// <summary>
		/// Indicates whether the control is read-only, or accepts modification or not.
		/// </summary>
		public bool ReadOnly { get { return Field.ReadOnly; } }

		/// <summary>
		/// Indicated whether the user can tab anywhere into the control or not.
		/// </summary>
		public bool TabStop { get { return Field.TabStop; } }

        /// <summary>
        /// Indicates the text header displayed within this control.
        /// </summary>
        public string Text
		{
			get
			{
				// While focused the raw text is shown for editing; unfocused it is shown
				// formatted, and designer mode always shows raw text.
				return !IsDesigner && !string.IsNullOrEmpty(Field.NumericFormat) && !IsFocused
					? FormattedText
					: Field.Text;
			}
            set
            {
				// A read-only control silently ignores writes from the binding.
				if (ReadOnly)
					return;
				
                if (value != Field.Text)
				{
					try
					{
						// The field may reject the value by throwing; the formatted text is then
						// left as it was and the user hears a beep.
						Field.Text = value;

						SetFormattedText(Field.NumericFormat, value);
					}
					catch
					{
						SystemSounds.Beep.Play();
					}

					// Raised even after a rejected value so the view reloads the field's text and
					// discards the invalid input.
					OnPropertyChanged("Text");
                }
            }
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
		/// Indicates how characters are displayted within the control: normal/uppercase.
		/// </summary>
		public CharacterCasing Uppercase
		{
			get
			{
				return Field.Uppercase ? CharacterCasing.Upper : CharacterCasing.Normal;
			}
		}
		#endregion

		#region Event handling methods
		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// The formatted text is refreshed before the base handler raises Text, so bound views
			// never read a stale formatted value.
			if (args.PropertyName == "Text")
				SetFormattedText(Field.NumericFormat, Field.Text);

			base.OnFieldPropertyChanged(sender, args);

			switch (args.PropertyName)
			{
				case "BackColor":
					// Material brushes are only bound under the Material skin, so other skins skip
					// these notifications.
					if (SkinHelper.IsMaterial)
					{
						OnPropertyChanged("MaterialBrush");
						OnPropertyChanged("MaterialHoverBrush");
						OnPropertyChanged("MaterialFocusedBrush");
						OnPropertyChanged("MaterialButtonBrush");
					}
					break;

				case "ForeColor":
					if (SkinHelper.IsMaterial)
						OnPropertyChanged("MaterialOnBrush");
					break;
			}
		}

		/// <summary>
		/// Scales the control such that it becomes appropriate in size for the window being displayed.
		/// </summary>
		public override void ScaleControl()
		{
			base.ScaleControl();
			OnPropertyChanged("FontSize");
			OnPropertyChanged("InnerPadding");
		}
		#endregion
	}
}
