/*
 * Adapts an ITextBoxField to WPF bindings by turning field flags into WPF enums, brushes and
 * fonts, and by sending UI commands back to the field. When a DisplayFormat is set and the box is
 * not focused, Text returns the formatted text built by SetFormattedText; while focused it returns
 * the raw field text. The IsFocused setter raises a Text change so the shown string swaps. Field
 * changes arrive in OnFieldPropertyChanged, which rebuilds the formatted text first and then
 * announces the dependent properties. ScaleControl announces the size-derived properties again.
 */
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.Tasks;
using ixrinia.Utilities.UI;
using System;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
	public class TextBoxViewModel : ControlViewModel<ITextBoxField>
	{
		/// <summary>
		/// Focus state comes in through the IsFocused binding and decides whether Text returns the
		/// formatted string or the raw one.
		/// </summary>
		bool m_IsFocused = false;

		public TextBoxViewModel(FormViewModel form, ITextBoxField field)
			: base(form, field)
		{
			// OnChange and OnClick call the field directly. The other commands go through
			// TriggerEvent with the command name and the field's handler.
			OnChange = new DelegateCommand((p) => Field.Change());
			OnClick = new DelegateCommand((p) => Field.Click());
			OnDblClick = new DelegateCommand((p) => TriggerEvent(nameof(OnDblClick), Field.OnDblClick));
			OnGotFocus = new DelegateCommand((p) => TriggerEvent(nameof(OnGotFocus), Field.OnGotFocus));
			OnLostFocus = new DelegateCommand((p) => TriggerEvent(nameof(OnLostFocus), Field.OnLostFocus));
			// Builds the formatted text at construction, so an unfocused Text has a value before
			// any field change arrives.
			SetFormattedText(field.DisplayFormat, field.Text);
		}

		public System.Windows.TextAlignment Alignment
		{
			get
			{
				// Only Right maps to right alignment; any other value becomes Left.
				if (Field.Alignment == SimpleAlignment.Right)
					return System.Windows.TextAlignment.Right;
				return System.Windows.TextAlignment.Left;
			}
		}

		public System.Windows.Media.Brush BackColor
		{
			get
			{
				// A null BackColor yields a null brush, not a default one.
				return Field.BackColor?.ToSolidColorBrush();
			}
		}

		public int CCSID => Field.CCSID;

		public DbcsType DbcsType => Field.DBCSType;

		public bool Enabled => Field.Enabled;

		public bool Fixed => Field.Fixed;

		public System.Windows.FontWeight FontBold
		{
			get
			{
				if (Field.FontBold == false)
					return System.Windows.FontWeights.Normal;
				return System.Windows.FontWeights.Bold;
			}
		}

		public System.Windows.FontStyle FontItalic
		{
			get
			{
				if (Field.FontItalic == false)
					return System.Windows.FontStyles.Normal;
				return System.Windows.FontStyles.Italic;
			}
		}

		public System.Windows.Media.FontFamily FontName
		{
			get
			{
				return GetFontFamily();
			}
		}

		public double FontSize
		{
			get
			{
				return ScaleFontSize(GetFontSize());
			}
		}

		public System.Windows.TextDecorationCollection FontUnderline
		{
			get
			{
				if (Field.FontUnderline == false)
					return null;
				return System.Windows.TextDecorations.Underline;
			}
		}

		public System.Windows.Media.Brush ForeColor
		{
			get
			{
				return Field.ForeColor?.ToSolidColorBrush();
			}
		}
		public System.Windows.Thickness InnerPadding
		{
			get
			{
				// Horizontal padding is ScaleX minus 2. With ScaleX 1 it is -1, and with ScaleX 2
				// it is 0. The vertical padding stays at 1.
				double offset = -2.0;
				offset += Form.ScaleX;
				return new Thickness(offset, 1, offset, 1);
			}
		}

		public bool IsFocused
		{
			get
			{
				return m_IsFocused;
			}
			set
			{
				if (value != m_IsFocused)
				{
					m_IsFocused = value;
					// Text only depends on focus when a DisplayFormat exists, so without one no
					// notification is needed.
					if (string.IsNullOrEmpty(Field.DisplayFormat) == false)
						OnPropertyChanged(nameof(Text));
				}
			}
		}

		public System.Windows.Media.Brush MaterialOnBrush => Material.CreateBrush(Field.ForeColor, Material.OnBackgroundColor);
		public System.Windows.Media.Brush MaterialBrush => Material.CreateBrush(Field.BackColor, Material.BackgroundColor);
		public System.Windows.Media.Brush MaterialHoverBrush => Material.CreateBrush(Field.BackColor, Material.BackgroundColor, -0.05);
		public System.Windows.Media.Brush MaterialFocusedBrush => Material.CreateBrush(Field.BackColor, Material.BackgroundColor, -0.10);

		public int MaxLength => Field.MaxLength;

		public bool MultiLine => Field.MultiLine;

		public DelegateCommand OnChange { get; }

		public DelegateCommand OnClick { get; }
		public DelegateCommand OnDblClick { get; }
		public DelegateCommand OnGotFocus { get; }
		public DelegateCommand OnLostFocus { get; }

		public bool IsPassword => Field.IsPassword;

		public char PasswordChar
		{
			get
			{
				// Only the first character of PasswordChar is used; a null or empty value gives
				// '\0'.
				if (string.IsNullOrEmpty(Field.PasswordChar))
					return '\0';
				return Field.PasswordChar[0];
			}
		}
		public string Placeholder => Field.Placeholder;

		public System.Windows.Visibility PlaceholderVisibility
		{
			get
			{
				// Visible only when there is a placeholder and the text is empty. Hidden keeps the
				// placeholder's layout space.
				if (string.IsNullOrEmpty(Field.Placeholder) == false && string.IsNullOrEmpty(Field.Text) == true)
					return Visibility.Visible;
				return Visibility.Hidden;
			}
		}

		public bool ReadOnly => Field.ReadOnly;
		public double RevealImageSize
		{
			get
			{
				double preferred = this.FontSize * 1.5;
				// Example: FontSize 12 gives a preferred size of 18. Height 30 with vertical
				// padding 1 and 1 gives 30-2-2-1-1-2-4 = 18, so the result is 18. With Height 24
				// the result drops to 12, and a small Height can make it zero or negative.
				double maximum = this.Height - 2.0 - 2.0 - this.InnerPadding.Top - this.InnerPadding.Bottom - 2.0 - 4.0;
				return Math.Min(preferred, maximum);
			}
		}

		public bool SpellCheck => Field.SpellCheck;

		public XmlLanguage SpellCheckLanguage
		{
			get
			{
				// Follows the current culture on each read rather than any field setting.
				return XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
			}
		}

		public bool TabStop => Field.TabStop;

		public string Text
		{
			get
			{
				// In designer mode the raw text is always shown.
				if (!IsDesigner && string.IsNullOrEmpty(Field.DisplayFormat) == false && IsFocused == false)
					return this.FormattedText;
				return Field.Text;
			}
			set
			{
				// Compares against the shown Text, which is the formatted string when unfocused
				// with a DisplayFormat.
				if (value != Text)
				{
					// An exception from setting Field.Text or from formatting is swallowed and a
					// system beep plays. The notifications below still run, so the binding rereads
					// whatever the field now holds.
					try
					{
						Field.Text = value;
						this.SetFormattedText(Field.DisplayFormat, value);
					}
					catch
					{
						SystemSounds.Beep.Play();
					}
					OnPropertyChanged(nameof(Text));
					if (string.IsNullOrEmpty(Field.Placeholder) == false)
						OnPropertyChanged(nameof(PlaceholderVisibility));
				}
			}
		}

		public string ToolTipText
		{
			get
			{
				if (string.IsNullOrEmpty(Field.ToolTipText) == false)
					return Field.ToolTipText;
				return null;
			}
		}

		public System.Windows.Controls.CharacterCasing Uppercase
		{
			get
			{
				if (Field.Uppercase == false)
					return System.Windows.Controls.CharacterCasing.Normal;
				return System.Windows.Controls.CharacterCasing.Upper;
			}
		}
		public System.Windows.TextWrapping TextWrapping
		{
			get
			{
				if (Field.MultiLine == false)
					return System.Windows.TextWrapping.NoWrap;
				return System.Windows.TextWrapping.Wrap;
			}
		}

		public System.Windows.VerticalAlignment VerticalContentAlignment
		{
			get
			{
				if (Field.MultiLine == false)
					return System.Windows.VerticalAlignment.Center;
				return System.Windows.VerticalAlignment.Top;
			}
		}

		public System.Windows.Controls.ScrollBarVisibility VerticalScrollBarVisibility
		{
			get
			{
				if (Field.MultiLine == false)
					return System.Windows.Controls.ScrollBarVisibility.Hidden;
				if (SkinHelper.IsMaterial == false)
					return System.Windows.Controls.ScrollBarVisibility.Visible;
				return System.Windows.Controls.ScrollBarVisibility.Auto;
			}
		}

		protected override void OnFieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// The formatted text is rebuilt before the base handler runs, so any Text notification
			// raised there reads the new value.
			if (args.PropertyName == nameof(Field.Text))
				SetFormattedText(Field.DisplayFormat, Field.Text);
			base.OnFieldPropertyChanged(sender, args);
			switch (args.PropertyName)
			{
				case nameof(Field.ForeColor):
					// Material brushes are only announced under the Material skin.
					if (SkinHelper.IsMaterial)
					{
						OnPropertyChanged(nameof(MaterialOnBrush));
					}
					break;
				case nameof(Field.BackColor):
					if (SkinHelper.IsMaterial)
					{
						OnPropertyChanged(nameof(MaterialBrush));
						OnPropertyChanged(nameof(MaterialHoverBrush));
						OnPropertyChanged(nameof(MaterialFocusedBrush));
					}
					break;
				case nameof(Field.PasswordChar):
					// A change to IsPassword is announced only in designer mode.
					if (Form.IsDesigner)
						OnPropertyChanged(nameof(IsPassword));
					break;
				case nameof(Field.MultiLine):
					OnPropertyChanged(nameof(TextWrapping));
					OnPropertyChanged(nameof(VerticalContentAlignment));
					OnPropertyChanged(nameof(VerticalScrollBarVisibility));
					break;
				case nameof(Field.Text):
					if (string.IsNullOrEmpty(Field.Placeholder) == false)
						OnPropertyChanged(nameof(PlaceholderVisibility));
					break;
			}
		}

		public override void ScaleControl()
		{
			// Font size, padding and reveal size depend on form scale, so they are announced
			// before the base scaling runs.
			base.OnPropertyChanged(nameof(FontSize));
			base.OnPropertyChanged(nameof(InnerPadding));
			base.OnPropertyChanged(nameof(RevealImageSize));
			base.ScaleControl();
		}
	}
}
